/*
 * Owns one main window, built with a MainWindowViewModel from the Splat locator, and tracks in a
 * reactive State property whether it is opened or hidden. Activate messages from the message bus
 * and tray icon clicks both go through TrayIconClick. It brings an open window forward and
 * otherwise calls ShowHide; subclasses call ShowHide and Exit.
 */
using System;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Selratia.Agent.Domain.Contracts.ClientCommunication;
using Selratia.Agent.DesktopApp.Views;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using static Selratia.Agent.Domain.Contracts.ClientCommunication.MessageType;
// ReSharper disable VirtualMemberCallInConstructor

namespace Selratia.Agent.DesktopApp.ViewModels;

public abstract class ApplicationViewModel: ViewModelBase
{
    private readonly MainWindow _mainWindow;

    public ApplicationViewModel(bool hidden)
    {
        // Handlers run on the main thread scheduler because TrayIconClick touches the window.
        MessageBus.Current.Listen<Message>(Activate.ToString())
                  .Cast<ActivateMessage>()
                  .ObserveOn(RxApp.MainThreadScheduler)
                  .Subscribe(_ => TrayIconClick());

        _mainWindow = new MainWindow()
                      {
                          DataContext = Locator.Current.GetService<MainWindowViewModel>()
                      };
        
        if (hidden)
        {
            // The window is shown once and hidden straight away, so it starts Hidden after having
            // been shown.
            _mainWindow.Show();
            _mainWindow.Hide();
            State = MainWindowState.Hidden;
        }
        else
        {
            _mainWindow.Show();
            State = MainWindowState.Opened;
        }
    }

    [Reactive]
    public MainWindowState State { get; set; }

    public void TrayIconClick()
    {
        if (State == MainWindowState.Opened)
        {
            _mainWindow.Activate();
        }
        else
        {
            ShowHide();
        }
    }

    protected void ShowHide()
    {
        if (State == MainWindowState.Hidden)
        {
            _mainWindow.Show();
            State = MainWindowState.Opened;
        }
        else if (State == MainWindowState.Opened)
        {
            _mainWindow.Hide();
            State = MainWindowState.Hidden;
        }
        else if (State == MainWindowState.Minimized)
        {
            // A minimized window is restored to Normal while State stays Minimized.
            _mainWindow.WindowState = WindowState.Normal;
        }
    }

    /// <summary>
    /// Throws if the lifetime is not a classic desktop one.
    /// </summary>
    protected void Exit()
    {
        (Application.Current!.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)!.Shutdown();
    }
}
