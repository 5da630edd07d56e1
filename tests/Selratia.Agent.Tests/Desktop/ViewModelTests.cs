/*
 * Tests the desktop view models against one fake that serves as both the agent service and the
 * deployment service. Notifications are caught from a real NotificationMessageManager. Changes
 * pushed by the agent are sent through ReactiveUI's MessageBus under the message type's name as
 * contract. Pages are activated by hand through their Activator.
 */
extern alias desktop;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia.Notification;
using desktop::Selratia.Agent.DesktopApp.Services;
using desktop::Selratia.Agent.DesktopApp.Services.DeploymentService;
using desktop::Selratia.Agent.DesktopApp.ViewModels;
using Grpc.Core;
using ReactiveUI;
using Selratia.Agent.Domain.Contracts.ClientCommunication;
using Selratia.Agent.Domain.Enums;
using static desktop::Selratia.Agent.DesktopApp.Services.DeploymentService.GetAvailableAppDeploymentsResult;

namespace Selratia.Agent.Tests.Desktop;

public class ViewModelTests
{
    /// <summary>
    /// A null state makes GetState throw an Unavailable RpcException, which is what the view models
    /// see when the agent is down.
    /// </summary>
    private class FakeAgent(AgentState? state) : IAgentService, IDeploymentService
    {
        public GetAvailableAppDeploymentsResult Apps { get; set; } = new() { Deployments = [] };
        /// <summary>
        /// Run returns this text; it is null by default.
        /// </summary>
        public Func<string?> RunAnswer { get; set; } = () => null;
        public List<(int, bool)> Runs { get; } = new();

        public Task<AgentState> GetState(CancellationToken cancellationToken = default)
            => state is { } s ? Task.FromResult(s) : throw new RpcException(new Status(StatusCode.Unavailable, "down"));

        public Task<GetAvailableAppDeploymentsResult> GetAvailableAppDeployments(CancellationToken cancellationToken = default) => Task.FromResult(Apps);

        public Task<GetAvailableScriptDeploymentsResult> GetAvailableScriptDeployments(CancellationToken cancellationToken = default)
            => Task.FromResult(new GetAvailableScriptDeploymentsResult { Deployments = [] });

        public Task<string> Run(int packageId, bool uninstall)
        {
            Runs.Add((packageId, uninstall));
            return Task.FromResult(RunAnswer()!);
        }
    }

    private readonly NotificationMessageManager _notifications = new();
    /// <summary>
    /// The message of every queued notification, in order, collected by the handler that the
    /// constructor attaches.
    /// </summary>
    private readonly List<string?> _shown = new();

    public ViewModelTests()
    {
        _notifications.MessageQueued += (_, m) => _shown.Add(m.Message);
    }

    private static Deployment App(int id, DeploymentAvailability availability, DeploymentAction? action, PackageDetectionStatus status) => new()
    {
        Availability = availability,
        Action = action,
        Package = new Package { Id = id, AppName = $"App {id}", AppVersion = "1.0", AppVendor = "V", DetectionStatus = status }
    };

    /// <summary>
    /// Builds the apps page with its own main window view model and activates it. Disposing the
    /// returned handle deactivates the page.
    /// </summary>
    private (AvailableAppDeploymentsViewModel, IDisposable) Page(FakeAgent agent)
    {
        var page = new AvailableAppDeploymentsViewModel(agent, _notifications, new MainWindowViewModel(agent, _notifications));
        return (page, page.Activator.Activate());
    }

    [Fact]
    public void AppsPage_ShowsOneRowPerPackageWithTheActionsItsDeploymentsAllow()
    {
        var agent = new FakeAgent(AgentState.Ready)
        {
            Apps = new()
            {
                Deployments =
                [
                    App(1, DeploymentAvailability.Available, null, PackageDetectionStatus.NotInstalled),
                    App(2, DeploymentAvailability.Mandatory, DeploymentAction.Install, PackageDetectionStatus.Installed),
                    App(2, DeploymentAvailability.Mandatory, DeploymentAction.Uninstall, PackageDetectionStatus.Installed),
                    App(3, DeploymentAvailability.Mandatory, DeploymentAction.Uninstall, PackageDetectionStatus.Failed),
                ]
            }
        };
        var (page, activation) = Page(agent);
        using var _ = activation;

        var rows = page.CollectionView.Cast<AppPackageVM>().OrderBy(r => r.Id).ToList();
        // Package 2 has two deployments but gets one row. Package 3 has only a mandatory uninstall
        // and a failed detection, and it gets no install.
        Assert.Equal([(1, true, true), (2, true, true), (3, false, true)], rows.Select(r => (r.Id, r.AllowInstall, r.AllowUninstall)));

        // The row's State has already followed the message by the next line, so the update happens
        // synchronously on send.
        MessageBus.Current.SendMessage<Message>(new PackageDetectionStatusChangeMessage(1, PackageType.Application, PackageDetectionStatus.Installed),
            MessageType.PackageDetectionStatusChange.ToString());
        Assert.Equal(PackageDetectionStatus.Installed, rows[0].State);
    }

    [Fact]
    public async Task AppsPage_RunsOnlyWhatIsConfirmedAndShowsTheAgentsErrors()
    {
        var agent = new FakeAgent(AgentState.Ready) { RunAnswer = () => "Нет активных развертываний по выбранному пакету." };
        var (page, activation) = Page(agent);
        // The page is left and shown again.
        activation.Dispose();
        using var _ = page.Activator.Activate();
        var answer = false;
        // Each confirmation returns the value of answer at that moment, so setting it between
        // commands decides whether they go ahead.
        page.Confirm.RegisterHandler(interaction => interaction.SetOutput(answer));
        var row = new AppPackageVM { Id = 7, AppName = "App 7", AppVersion = "1.0" };

        await page.InstallCommand.Execute(row);
        // Declining the confirmation leads to no call to the agent.
        Assert.Empty(agent.Runs);

        answer = true;
        await page.UninstallCommand.Execute(row);
        // The uninstall command passes true as Run's second argument.
        Assert.Equal([(7, true)], agent.Runs);
        // A text returned by Run is shown as a notification word for word.
        Assert.Equal(["Нет активных развертываний по выбранному пакету."], _shown);

        agent.RunAnswer = () => throw new RpcException(new Status(StatusCode.Unavailable, "down"));
        await page.InstallCommand.Execute(row);
        // When Run throws, the page builds its own message from the app's name and version
        // followed by the unavailable-agent text.
        Assert.Equal("При установке приложения 'App 7 1.0' произошла ошибка. Сервис агента недоступен.", _shown[^1]);

        // The page that came back still follows the agent's running deployment.
        MessageBus.Current.SendMessage<Message>(new CurrentDeploymentChangeMessage(DeploymentAction.Install, PackageType.Application, "App 8"),
            MessageType.CurrentDeploymentChange.ToString());
        // While the agent reports a running install of another app, the install command cannot
        // execute for this row.
        Assert.False(((System.Windows.Input.ICommand)page.InstallCommand).CanExecute(row));
    }

    [Theory]
    [InlineData(AgentState.Registration, "Агент ожидает регистрации на сервере.")]
    [InlineData(null, "Сервис агента недоступен.")]
    public async Task MainWindow_ShowsWhyTheAgentIsNotReady(AgentState? state, string text)
    {
        var window = new MainWindowViewModel(new FakeAgent(state), _notifications);
        // GetState is asynchronous, so the page can be set after construction. Waiting for a
        // non-null CurrentPage keeps the check from running too early.
        await window.WhenAnyValue(w => w.CurrentPage).FirstAsync(p => p is not null).ToTask().WaitAsync(TimeSpan.FromSeconds(30));

        Assert.Equal(text, Assert.IsType<NotReadyViewModel>(window.CurrentPage).Text);
        Assert.False(window.IsLoading);
        // Only the failed call also raises a notification; the Registration state only sets the
        // page's text.
        Assert.Equal(state is null, _shown.Contains("Сервис агента недоступен."));
    }
}
