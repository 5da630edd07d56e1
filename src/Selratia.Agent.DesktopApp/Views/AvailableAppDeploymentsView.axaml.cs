/*
 * Shows a modal Yes/No confirmation box each time the view model's Confirm interaction is raised,
 * passing the interaction's input as the message and returning the user's choice as a bool.
 */
using System.Reactive;
using Avalonia.ReactiveUI;
using ReactiveUI;
using MsBox.Avalonia;
using System.Collections.Generic;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Models;
using MsBox.Avalonia.Dto;
using Avalonia.Media;
using Avalonia.VisualTree;
using Avalonia.Controls;
using Selratia.Agent.DesktopApp.ViewModels;

namespace Selratia.Agent.DesktopApp.Views;

public partial class AvailableAppDeploymentsView : ReactiveUserControl<AvailableAppDeploymentsViewModel>
{
    public AvailableAppDeploymentsView()
    {
        InitializeComponent();
        // Registration is handed to the activation disposable, so the handler exists only while
        // the view is active and is removed on deactivation.
        this.WhenActivated(d => d(ViewModel!.Confirm.RegisterHandler(async interaction =>
        {
            // The dialog is shown modally over the nearest ancestor Window, centered on it.
            var result = await MessageBoxManager.GetMessageBoxCustom(
                new MessageBoxCustomParams
                {
                    ButtonDefinitions = new List<ButtonDefinition>
                    {
                        new ButtonDefinition { Name = "Да", IsDefault = true },
                        new ButtonDefinition { Name = "Нет", IsCancel = true },
                    },
                    ContentTitle = "Подтверждение",
                    ContentMessage = interaction.Input,
                    Icon = Icon.Question,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    FontFamily = new FontFamily("avares://Avalonia.Fonts.Inter/Assets#Inter"),
                })
                .ShowWindowDialogAsync(this.FindAncestorOfType<Window>());
            // Only the "Да" button name maps to true; any other result gives false.
            interaction.SetOutput(result == "Да");
        })));
    }
}
