/*
 * Answers the view model's Confirm interaction by showing a modal yes/no question box with the
 * interaction's text as its message. It sends back true only when the "Да" button is chosen.
 */
using Avalonia.Media;
using Avalonia.ReactiveUI;
using Avalonia.VisualTree;
using ReactiveUI;
using System;
using Selratia.Agent.DesktopApp.ViewModels;
namespace Selratia.Agent.DesktopApp.Views;

using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Models;
using System.Collections.Generic;

public partial class AvailableScriptDeploymentsView : ReactiveUserControl<AvailableScriptDeploymentsViewModel>
{
    public AvailableScriptDeploymentsView()
    {
        InitializeComponent();

        // Registering inside WhenActivated disposes the handler when the view deactivates, so
        // confirmations are only answered while the view is shown.
        this.WhenActivated(action =>
        {
            action(ViewModel!.Confirm.RegisterHandler(async interaction =>
            {
                var messageBox = MessageBoxManager
                .GetMessageBoxCustom(new MessageBoxCustomParams
                {
                    ButtonDefinitions = new List<ButtonDefinition>
                    {
                        new ButtonDefinition { Name = "Да", IsDefault = true },
                        new ButtonDefinition { Name = "Нет", IsCancel = true },
                    },
                    ContentTitle = "Подтверждение",
                    ContentMessage = interaction.Input,
                    Icon = Icon.Question,
                    WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner,
                    FontFamily = new FontFamily("avares://Avalonia.Fonts.Inter/Assets#Inter"),
                });

                // The dialog is owned by the window containing this control. Awaiting it keeps the
                // interaction pending until the box closes.
                var result = await messageBox.ShowWindowDialogAsync(this.FindAncestorOfType<Avalonia.Controls.Window>());

                // Any result other than the "Да" button name yields false.
                interaction.SetOutput(result == "Да");
            }));
        });
    }
}
