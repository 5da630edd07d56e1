/*
 * Drives the desktop app's tray commands on Avalonia's headless platform. After each step it
 * records whether the main window is visible and which state the view model reports. The assembly
 * attribute names this class, so BuildAvaloniaApp sets up the app for the AvaloniaFact tests.
 */
extern alias desktop;
using System.Reactive.Linq;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.ReactiveUI;
using desktop::Selratia.Agent.DesktopApp.ViewModels;
using ReactiveUI;
using Splat;

[assembly: AvaloniaTestApplication(typeof(Selratia.Agent.Tests.Desktop.TrayTests))]

namespace Selratia.Agent.Tests.Desktop;

public class TrayTests
{
    /// <summary>
    /// The desktop app on Avalonia's headless platform. Only views' activation is taken from
    /// Avalonia.ReactiveUI: its main-thread scheduler would hold up the other tests.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp()
    {
        Locator.CurrentMutable.RegisterConstant<IActivationForViewFetcher>(new AvaloniaActivationForViewFetcher());
        return AppBuilder.Configure<desktop::Selratia.Agent.DesktopApp.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }

    [AvaloniaFact]
    public async Task TheTrayIconShowsAndHidesTheWindowAndClosingHidesIt()
    {
        desktop::Selratia.Agent.DesktopApp.App.Register();
        var app = new DesktopApplicationViewModel(hidden: true);
        Avalonia.Application.Current!.DataContext = app;
        // The window is a private field of the ApplicationViewModel base class. It is read by
        // reflection so the test observes the same window the commands act on.
        var window = (Window)typeof(ApplicationViewModel).GetField("_mainWindow", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(app)!;
        var seen = new List<(bool, MainWindowState)>();
        // Executes the command if there is one, then the action, then records visibility and
        // state. A call with neither records the current state alone.
        async Task Do(ReactiveCommandBase<System.Reactive.Unit, System.Reactive.Unit>? command, Action? action = null)
        {
            if (command is not null)
            {
                await command.Execute();
            }
            action?.Invoke();
            seen.Add((window.IsVisible, app.State));
        }

        await Do(null);
        await Do(app.TrayIconClickCommand);
        // Closing does not get rid of the window: the next tray click shows it again.
        await Do(null, () => window.Close());
        await Do(app.TrayIconClickCommand);
        // A click on a window that is already open keeps it open. After minimizing, a click
        // restores it to Opened.
        await Do(app.TrayIconClickCommand);
        await Do(null, () => window.WindowState = WindowState.Minimized);
        await Do(app.TrayIconClickCommand);
        await Do(app.ShowHideCommand);

        Assert.Equal([(false, MainWindowState.Hidden), (true, MainWindowState.Opened), (false, MainWindowState.Hidden),
            (true, MainWindowState.Opened), (true, MainWindowState.Opened), (true, MainWindowState.Minimized),
            (true, MainWindowState.Opened), (false, MainWindowState.Hidden)], seen);
    }
}
