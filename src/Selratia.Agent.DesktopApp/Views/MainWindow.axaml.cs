/*
 * Keeps the application view model's window state in step with this window: a user close hides the
 * window and records it as hidden, and window state changes are reported as minimized or normal.
 * List containers are enabled only for menu item entries.
 */
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using Selratia.Agent.DesktopApp.Models;
using Selratia.Agent.DesktopApp.ViewModels;

namespace Selratia.Agent.DesktopApp.Views;

public partial class MainWindow : ReactiveWindow<MainWindowViewModel>
{
    /// <summary>
    /// The cast throws if the application's DataContext is not an ApplicationViewModel.
    /// </summary>
    private ApplicationViewModel AppViewModel => (ApplicationViewModel)Application.Current!.DataContext!;

    public MainWindow()
    {
        InitializeComponent();
        itemListBox.ContainerPrepared += OnItemListBoxContainerPrepared;
    }

    private void OnItemListBoxContainerPrepared(object sender, ContainerPreparedEventArgs e)
    {
        e.Container.IsEnabled = e.Container.DataContext is MenuItemInfo;
    }

    private void Window_Closing(object sender, WindowClosingEventArgs e)
    {
        // Only a user-initiated close is intercepted; other close reasons proceed normally.
        if (e.CloseReason == WindowCloseReason.WindowClosing)
        {
            Hide();

            AppViewModel.State = MainWindowState.Hidden;

            // Cancelling keeps the window alive so it can be shown again.
            e.Cancel = true;
        }
    }

    private void Window_PropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.NewValue is WindowState state)
        {
            // Any state other than minimized, such as maximized, is recorded as normal.
            AppViewModel.State = state == WindowState.Minimized ? MainWindowState.Minimized : MainWindowState.Normal;
        }
    }
}
