/*
 * Drives the main window from three sources. A poll of the agent's state switches between the page
 * menu and a not-ready page. Two message-bus streams give the running deployment and the next
 * maintenance period for the status bar. Choosing a menu item resolves its page view model through
 * the service locator. Other pages read DeploymentRunning to block new runs while one is in
 * progress.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using Avalonia.Notification;
using Grpc.Core;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Selratia.Agent.DesktopApp.Extensions;
using Selratia.Agent.DesktopApp.Models;
using Selratia.Agent.DesktopApp.Services;
using Selratia.Agent.Domain.Contracts.ClientCommunication;
using Selratia.Agent.Domain.Enums;
using Splat;

namespace Selratia.Agent.DesktopApp.ViewModels;

/// <summary>
/// The main window: the menu of pages while the agent is ready, the reason it is not otherwise, and
/// the status bar with the running deployment and the next maintenance period.
/// </summary>
public class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// The gap between the end of one state request and the start of the next; the first request
    /// starts at once.
    /// </summary>
    public static readonly TimeSpan StatePollInterval = TimeSpan.FromSeconds(5);

    private readonly IAgentService _agentService;

    public MainWindowViewModel(IAgentService agentService, INotificationMessageManager notificationManager)
    {
        _agentService = agentService;
        NotificationManager = notificationManager;

        // The plain string is a group heading; only MenuItemInfo entries can open a page.
        MenuItems = new ObservableCollection<object>
        {
            "Развертывания",
            new MenuItemInfo { Title = "Приложения", Icon = "mdi-apps", ViewModelType = typeof(AvailableAppDeploymentsViewModel) },
            new MenuItemInfo { Title = "Скрипты", Icon = "mdi-script-text", ViewModelType = typeof(AvailableScriptDeploymentsViewModel) }
        };
        ToggleMenuCommand = ReactiveCommand.Create(() => { IsMenuOpen = !IsMenuOpen; });
        this.WhenAnyValue(x => x.IsMenuOpen)
            .Select(open => open ? "Скрыть меню" : "Показать меню")
            .ToPropertyEx(this, x => x.MenuToolTip);
        // The OfType step skips the heading and null, so clearing the selection leaves the current
        // page as it is.
        this.WhenAnyValue(x => x.SelectedMenuItem)
            .OfType<MenuItemInfo>()
            .Subscribe(item => CurrentPage = (ViewModelBase?)Locator.Current.GetService(item.ViewModelType));

        // Replay(1) with an immediate Connect keeps the latest message for pages that subscribe
        // later. StartWith(null) means "nothing running" until the first message arrives. A
        // message of another type also becomes null through the cast.
        var currentDeployment = MessageBus.Current.Listen<Message>(MessageType.CurrentDeploymentChange.ToString())
            .Select(m => m as CurrentDeploymentChangeMessage)
            .StartWith((CurrentDeploymentChangeMessage?)null)
            .Replay(1);
        currentDeployment.Connect();
        DeploymentRunning = currentDeployment.Select(m => m is not null);
        IsProgressVisible = DeploymentRunning;
        ProgressText = currentDeployment.Select(m => m is null ? string.Empty
            : $"{(m.Action == DeploymentAction.Uninstall ? "Удаление" : "Установка")} " +
              $"{(m.PackageType == PackageType.Script ? "скрипта" : "приложения")} '{m.PackageName}'...");

        // This stream is built the same way as the deployment stream: null hides the status
        // message, and the latest period is replayed to late subscribers.
        var maintenancePeriod = MessageBus.Current.Listen<Message>(MessageType.NextMaintenancePeriodChange.ToString())
            .Select(m => m as NextMaintenancePeriodChangeMessage)
            .StartWith((NextMaintenancePeriodChangeMessage?)null)
            .Replay(1);
        maintenancePeriod.Connect();
        IsMessageVisible = maintenancePeriod.Select(p => p is not null);
        // Both ends are converted to local time, but the end is shown only as hours and minutes.
        MessageText = maintenancePeriod.Select(p => p is null ? string.Empty
            : $"Окно обслуживания: {p.Begin.ToLocalTime():dd.MM.yyyy HH:mm} – {p.End.ToLocalTime():HH:mm}");

        // FromAsync with Concat runs the requests one after another, so a slow reply never
        // overlaps the next poll. DistinctUntilChanged passes on changes only; e.g. the results
        // Ready, Ready, null, null, Ready reach the handler as Ready, null, Ready. Publish shares
        // this one polling loop among all subscribers.
        var states = Observable.Timer(TimeSpan.Zero, StatePollInterval, RxApp.TaskpoolScheduler)
            .Select(_ => Observable.FromAsync(GetState))
            .Concat()
            .DistinctUntilChanged()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Publish();
        IsMenuEnabled = states.Select(s => s == AgentState.Ready);
        states.Subscribe(OnAgentState);
        // Polling starts only here, after both consumers are attached. Subscribers that attach
        // later see only the following changes.
        states.Connect();
    }

    public INotificationMessageManager NotificationManager { get; }

    public ObservableCollection<object> MenuItems { get; }

    [Reactive]
    public object? SelectedMenuItem { get; set; }

    [Reactive]
    public ViewModelBase? CurrentPage { get; set; }

    [Reactive]
    public bool IsLoading { get; set; } = true;

    [Reactive]
    public bool IsMenuOpen { get; set; } = true;

    [ObservableAsProperty]
    public string MenuToolTip { get; }

    public ReactiveCommand<Unit, Unit> ToggleMenuCommand { get; }

    public IObservable<bool> IsMenuEnabled { get; }

    /// <summary>
    /// True while the agent runs a deployment; the pages allow no other meanwhile.
    /// </summary>
    public IObservable<bool> DeploymentRunning { get; }

    public IObservable<bool> IsProgressVisible { get; }

    public IObservable<string> ProgressText { get; }

    public IObservable<bool> IsMessageVisible { get; }

    public IObservable<string> MessageText { get; }

    /// <summary>
    /// Null when the agent service cannot be reached.
    /// </summary>
    private async Task<AgentState?> GetState()
    {
        try
        {
            // Only RpcException is turned into null; any other exception leaves this method.
            return await _agentService.GetState();
        }
        catch (RpcException)
        {
            return null;
        }
    }

    private void OnAgentState(AgentState? state)
    {
        // The first result, whatever it is, ends the loading state.
        IsLoading = false;
        if (state == AgentState.Ready)
        {
            // Selects the first page only when nothing is selected. Non-ready states clear the
            // selection, so a return to Ready always reopens the first page.
            SelectedMenuItem ??= MenuItems.OfType<MenuItemInfo>().First();
            return;
        }
        if (state is null)
        {
            // Thanks to DistinctUntilChanged, this notification appears once per loss of the
            // service, not on every poll.
            NotificationManager.ApiUnavailable();
        }
        SelectedMenuItem = null;
        // The fallback arm covers null, that is, a service that cannot be reached.
        CurrentPage = new NotReadyViewModel(state switch
        {
            AgentState.Registration => "Агент ожидает регистрации на сервере.",
            AgentState.Rejected => "Сервер отклонил регистрацию агента.",
            AgentState.Configuration => "Идет конфигурация агента...",
            AgentState.Error => "При конфигурации агента произошла ошибка.",
            _ => "Сервис агента недоступен."
        });
    }
}
