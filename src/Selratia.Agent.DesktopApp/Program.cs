using Avalonia;
using Avalonia.Controls;
using Avalonia.ReactiveUI;

[assembly: PropertyChanged.FilterType("Selratia.Agent.DesktopApp.ViewModels.")]

namespace Selratia.Agent.DesktopApp;

internal class Program
{
    /// <summary>
    /// "--hidden" starts the app in the tray without showing the window. The app ends only through
    /// the tray menu's Exit.
    /// </summary>
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp()
        .StartWithClassicDesktopLifetime(args, ShutdownMode.OnExplicitShutdown);

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace()
            .UseReactiveUI();
}
