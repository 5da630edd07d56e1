/*
 * Starts the desktop app. On a classic desktop lifetime it registers services and view models with
 * Splat's locator and creates the application view model, which is hidden when "--hidden" is
 * passed. It then starts listening to the agent's messages without awaiting the call.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Notification;
using Selratia.Agent.DesktopApp.GrpcServices.Deployments;
using Selratia.Agent.DesktopApp.Services;
using Selratia.Agent.DesktopApp.Services.DeploymentService;
using Selratia.Agent.DesktopApp.ViewModels;
using Splat;

namespace Selratia.Agent.DesktopApp;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// Registers the services and view models, then creates the application's view model, which
    /// opens the main window, and starts listening to the agent's messages.
    /// </summary>
    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            Register();
            DataContext = new DesktopApplicationViewModel(desktop.Args?.Contains("--hidden") == true);
            // The listening task is discarded, and because it gets no cancellation it keeps
            // retrying for the app's whole lifetime.
            _ = new ClientMessagesService().Listen(CancellationToken.None);
        }

        base.OnFrameworkInitializationCompleted();
    }

    public static void Register()
    {
        // Lazy singletons are built on first request, so their order here does not matter; the
        // single MainWindowViewModel is shared by both page view models.
        var locator = Locator.CurrentMutable;
        locator.RegisterLazySingleton<IAgentService>(() => new AgentService());
        locator.RegisterLazySingleton<IDeploymentService>(() => new DeploymentGrpcService());
        locator.RegisterLazySingleton<INotificationMessageManager>(() => new NotificationMessageManager());
        locator.RegisterLazySingleton(() => new MainWindowViewModel(
            Locator.Current.GetService<IAgentService>()!, Locator.Current.GetService<INotificationMessageManager>()!));
        // Pages are made anew each time they are shown.
        locator.Register(() => new AvailableAppDeploymentsViewModel(Locator.Current.GetService<IDeploymentService>()!,
            Locator.Current.GetService<INotificationMessageManager>()!, Locator.Current.GetService<MainWindowViewModel>()!));
        // Built the same way as the app deployments page, with each new instance getting the
        // shared main window view model.
        locator.Register(() => new AvailableScriptDeploymentsViewModel(Locator.Current.GetService<IDeploymentService>()!,
            Locator.Current.GetService<INotificationMessageManager>()!, Locator.Current.GetService<MainWindowViewModel>()!));
    }
}
