/*
 * Runs mandatory package deployments when their deadlines arrive and runs on-demand deployments
 * between them. Deployments that respect maintenance windows are held back until a known upcoming
 * window begins. Process is the long-running loop: it loads pending deployments, works out how
 * long to sleep, and wakes on a deadline, a maintenance period change, a DeploymentsChanged reload
 * request or an AvailableDeploymentRunning on-demand request. Each event is wrapped by a Wait
 * method into a one-shot task. RunAvailableDeployment raises the on-demand event and then waits
 * for DeploymentRunned or a Crashed state to report the outcome.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;

using Ardalis.GuardClauses;
using Ardalis.Result;

using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.Common.Interfaces.DeploymentService;
using Selratia.Agent.Application.Common.Interfaces.InstallerService;
using Selratia.Agent.Domain.Contracts.ClientCommunication;
using Selratia.Agent.Domain.Enums;
using Selratia.Agent.Domain.Events;

using MediatR;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Quartz;

namespace Selratia.Agent.Application.InstallerService;

public partial class DeploymentsScheduler
{
    private readonly ILogger<DeploymentsScheduler> _logger;
    private readonly IDeploymentService _deploymentService;
    private readonly IInstallerService _installerService;
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly ISchedulerFactory _schedulerFactory;
    private readonly MaintenanceWindowsScheduler _maintenanceWindowsScheduler;
    /// <summary>
    /// BehaviorSubject replays its latest value to new subscribers, so a late subscriber still
    /// learns the current deployment; null means none is running. CurrentDeployment hides OnNext
    /// behind AsObservable.
    /// </summary>
    private readonly BehaviorSubject<CurrentDeploymentChangeMessage> _currentDeployment= new (null);
    /// <summary>
    /// Guards _state and is shared with RunAvailableDeployment, so a state check and the
    /// subscription that follows it cannot interleave with a state change.
    /// </summary>
    private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Start time of the latest reload. OnDeploymentChanged drops notifications stamped earlier
    /// than this.
    /// </summary>
    private DateTime _deploymentsChanged = DateTime.UtcNow;

    public IObservable<CurrentDeploymentChangeMessage> CurrentDeployment { get => _currentDeployment.AsObservable(); }

    private DeploymentsSchedulerState _state = DeploymentsSchedulerState.Waiting;
    private DeploymentsSchedulerState State
    {
        get => _state;
        // Equal values return early, so StateChanged fires only on a real transition. The event is
        // raised after the semaphore is released, so handlers may take it again.
        set
        {
            if (_state == value)
            {
                return;
            }
            _semaphoreSlim.Wait();
            _state = value;
            _semaphoreSlim.Release();
            OnStateChanged(_state);
        }
    }

    public event EventHandler<DeploymentsSchedulerState>? StateChanged;
    public event EventHandler? DeploymentsChanged;
    public event EventHandler<Deployment>? AvailableDeploymentRunning;
    public event EventHandler<Deployment>? DeploymentRunned;


    public DeploymentsScheduler(
        ILogger<DeploymentsScheduler> logger,
        IDeploymentService deploymentService,
        IInstallerService installerService,
        IServiceScopeFactory serviceScopeFactory,
        ISchedulerFactory schedulerFactory,
        MaintenanceWindowsScheduler maintenanceWindowsScheduler)
    {
        _logger = Guard.Against.Null(logger);
        _deploymentService = Guard.Against.Null(deploymentService);
        _installerService = Guard.Against.Null(installerService);
        _serviceScopeFactory = Guard.Against.Null(serviceScopeFactory);
        _schedulerFactory = Guard.Against.Null(schedulerFactory);
        _maintenanceWindowsScheduler = Guard.Against.Null(maintenanceWindowsScheduler);
    }

    public async Task Init(CancellationToken cancellationToken)
    {
        await _maintenanceWindowsScheduler.Init(cancellationToken);
    }

    public async Task Process(CancellationToken stoppingToken)
    {
        // Declared outside the retry loop, so a still-pending on-demand request survives a crash
        // and is picked up on the next pass.
        var availableDeploymentRunningTask = WaitAvailableDeploymentRunning();
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // The timestamp and the DeploymentsChanged subscription are both set before the
                // query runs. A change made before this moment is already in the query result and
                // can be ignored. A change made during the query still triggers a reload.
                _deploymentsChanged = DateTime.UtcNow;
                var deploymentsChangedTask = WaitDeploymentsChanged();
                var deployments = await GetMandatoryDeployments(stoppingToken);

                while (!stoppingToken.IsCancellationRequested)
                {
                    var now = DateTime.UtcNow;

                    // Rechecked on every pass because deployments expire while the list is held
                    // between reloads.
                    deployments.RemoveAll(d => d.StopAt < now);

                    var deploymentsList = deployments.AsEnumerable();

                    DateTimeOffset? startAt = null;
                    // The first value the observable yields is taken as the current period. The
                    // task on the next line completes when a different period is published, which
                    // wakes the wait below.
                    var maintenancePeriod = await _maintenanceWindowsScheduler.MaintenancePeriod.FirstAsync();
                    var maintenancePeriodTask = _maintenanceWindowsScheduler.MaintenancePeriod.FirstAsync(p => p != maintenancePeriod).ToTask();
                    // This branch applies only when a window is known and begins in the future. If
                    // there is no period, or it has already begun, every deployment is scheduled
                    // by its own deadline.
                    if (maintenancePeriod is not null
                        && maintenancePeriod.Begin > now)
                    {
                        deploymentsList = deploymentsList.Where(d => d.IgnoreMaintenanceWindows);
                        var maintenancePeriodDeployment = deployments
                            .Where(d => !d.IgnoreMaintenanceWindows)
                            .OrderBy(d => d.DeadlineAt)
                            .FirstOrDefault();
                        if (maintenancePeriodDeployment is not null)
                        {
                            var deadline = new DateTimeOffset(maintenancePeriodDeployment.DeadlineAt!.Value, TimeSpan.Zero);
                            // Start at the later of the deadline and the window start. With a
                            // window at 22:00, a deadline of 20:00 gives 22:00 and a deadline of
                            // 23:00 gives 23:00. On waking, Begin is no longer after now, so the
                            // deployment enters the normal list with a passed deadline and runs.
                            startAt = deadline > maintenancePeriod.Begin ? deadline : maintenancePeriod.Begin;
                        }
                    }

                    var firstDeployment = deploymentsList
                        .OrderBy(d => d.DeadlineAt)
                        .FirstOrDefault();

                    var timeSpan = Timeout.InfiniteTimeSpan;

                    if (firstDeployment is not null)
                    {
                        now = DateTime.UtcNow;
                        // Overdue deployments run one after another without sleeping. A reload
                        // requested during a run is honoured only after that run, by the break
                        // below.
                        if (firstDeployment.DeadlineAt < now)
                        {
                            // RunDeployment's result becomes the task that represents the next
                            // on-demand request.
                            availableDeploymentRunningTask = await RunDeployment(firstDeployment, stoppingToken);
                            deployments.Remove(firstDeployment);
                            if (deploymentsChangedTask.IsCompleted)
                            {
                                break;
                            }
                            continue;
                        }
                        // The earliest deadline runs first because the list is ordered by
                        // DeadlineAt.
                        timeSpan = (TimeSpan)(firstDeployment.DeadlineAt - now);
                    }
                    if (startAt.HasValue)
                    {
                        var untilStart = startAt.Value - DateTimeOffset.UtcNow;
                        // Sleep until whichever comes first, the next deadline or the start of the
                        // held-back window.
                        if (timeSpan == Timeout.InfiniteTimeSpan || untilStart < timeSpan)
                        {
                            timeSpan = untilStart;
                        }
                    }

                    // A target that passed during the computation gives a negative span, which
                    // becomes zero. A large span is capped at Int32.MaxValue ms: a deadline 30
                    // days away (2,592,000,000 ms) becomes about 24.8 days, then the loop wakes
                    // and recomputes.
                    if (timeSpan != Timeout.InfiniteTimeSpan && timeSpan.TotalMilliseconds < 0)
                    {
                        timeSpan = TimeSpan.FromMilliseconds(0);
                    }
                    else if (timeSpan.TotalMilliseconds > Int32.MaxValue)
                    {
                        timeSpan = TimeSpan.FromMilliseconds(Int32.MaxValue);
                    }

                    // Tells subscribers nothing is running while the loop sleeps. The check avoids
                    // pushing repeated nulls.
                    if (_currentDeployment.Value is not null)
                    {
                        _currentDeployment.OnNext(null);
                    }
                    // Wake on whichever comes first: the nearest deadline or window start, a
                    // reload request, an on-demand request, or a change of the maintenance period.
                    // A delay of InfiniteTimeSpan waits only for the other three. The delay is
                    // cancelled once the wait is over, so no abandoned delay stays registered.
                    using var delayCancellation = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);
                    var completedTask = await Task.WhenAny(Task.Delay(timeSpan, delayCancellation.Token), deploymentsChangedTask, availableDeploymentRunningTask, maintenancePeriodTask);
                    delayCancellation.Cancel();

                    // Breaking out of the inner loop makes the outer loop reset the timestamp and
                    // reload from the database.
                    if (completedTask == deploymentsChangedTask)
                    {
                        break;
                    }

                    // The on-demand deployment runs, then a full reload follows.
                    if (completedTask == availableDeploymentRunningTask)
                    {
                        var deployment = await availableDeploymentRunningTask;
                        availableDeploymentRunningTask = await RunDeployment(deployment, stoppingToken);
                        break;
                    }

                    // Awaiting surfaces a fault or a cancellation. A delay cancelled by
                    // stoppingToken throws OperationCanceledException, which ends Process below.
                    await completedTask;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation anywhere in a pass, including the database query, ends processing
                // without logging.
                return;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "В работе планировщика развертываний произошла ошибка. Повторная попытка запуска будет произведена через 5 минут.");
                // Setting Crashed completes any pending RunAvailableDeployment caller with an
                // error.
                State = DeploymentsSchedulerState.Crashed;
                // The retry happens after five minutes, or sooner if a reload or on-demand request
                // arrives.
                var awakeningTask = WaitAwakening();
                var retryDelay = Task.Delay(TimeSpan.FromMinutes(5), stoppingToken);
                try
                {
                    var completedTask = await Task.WhenAny(retryDelay, awakeningTask);
                    await completedTask;
                }
                catch
                {
                    return;
                }
                finally
                {
                    // Runs on every exit path, including the return above, so the state never
                    // stays Crashed.
                    State = DeploymentsSchedulerState.Waiting;
                }
            }
        }
    }

    /// <summary>
    /// As a non-async step, the handler is attached when the method is called, before the first
    /// await. A notification raised right after the call is therefore not missed.
    /// </summary>
    private async Task WaitDeploymentsChanged()
    {
        var tcs = new TaskCompletionSource();
        EventHandler handler = (sender, args) => tcs.SetResult();
        DeploymentsChanged += handler;
        try
        {
            await tcs.Task;
        }
        finally
        {
            DeploymentsChanged -= handler;
        }
    }

    /// <summary>
    /// Completes with the first requested deployment and then detaches, so each request needs a
    /// fresh task.
    /// </summary>
    private async Task<Deployment> WaitAvailableDeploymentRunning()
    {
        var tcs = new TaskCompletionSource<Deployment>();
        EventHandler<Deployment> handler = (sender, deployment) => tcs.SetResult(deployment);
        AvailableDeploymentRunning += handler;
        try
        {
            return await tcs.Task;
        }
        finally
        {
            AvailableDeploymentRunning -= handler;
        }
    }

    /// <summary>
    /// Completes on either a reload request or an on-demand request, whichever arrives first.
    /// </summary>
    private async Task WaitAwakening()
    {
        var tcs = new TaskCompletionSource();
        EventHandler deploymentsChangedHandler = (sender, args) => tcs.SetResult();
        EventHandler<Deployment> availableDeploymentRunningHandler  = (sender, deployment) => tcs.SetResult();
        DeploymentsChanged += deploymentsChangedHandler;
        AvailableDeploymentRunning += availableDeploymentRunningHandler;
        try
        {
            await tcs.Task;
        }
        finally
        {
            DeploymentsChanged -= deploymentsChangedHandler;
            AvailableDeploymentRunning -= availableDeploymentRunningHandler;
        }
    }

    /// <summary>
    /// Success only if DeploymentRunned reports this same deployment; another deployment or a
    /// Crashed state gives an error. Record equality compares values and runtime type, so an equal
    /// Deployment fetched by another query still matches.
    /// </summary>
    private async Task<Result> WaitAvailableDeploymentRunned(Deployment deployment)
    {
        var tcs = new TaskCompletionSource<Result>();
        EventHandler<Deployment> deploymentRunnedHandler = (sender, args) => tcs.SetResult(args == deployment ? Result.Success() : Result.Error("В данный момент уже идет установка/удаление другого пакета. Повторите попытку позже."));
        EventHandler<DeploymentsSchedulerState> stateChangedHandler = (sender, args) =>
        {
            if(args== DeploymentsSchedulerState.Crashed)
            {
                tcs.SetResult(Result.Error("В работе планировщика развертываний произошла ошибка. Повторите попытку позже."));
            }
        };
        DeploymentRunned += deploymentRunnedHandler;
        StateChanged += stateChangedHandler;
        try
        {
            return await tcs.Task;
        }
        finally
        {
            DeploymentRunned -= deploymentRunnedHandler;
            StateChanged -= stateChangedHandler;
        }
    }

    /// <summary>
    /// Deadline and stop time are added here for the Process loop's scheduling; on-demand runs use
    /// the base record.
    /// </summary>
    public record MandatoryDeployment(
        int Id,
        DeploymentAction Action,
        int PackageId,
        PackageType PackageType,
        string Name,
        bool IgnoreMaintenanceWindows,
        bool InventoryRequired,
        DateTime? DeadlineAt,
        DateTime? StopAt)
        : Deployment(
              Id,
              Action,
              PackageId,
              PackageType,
              Name,
              IgnoreMaintenanceWindows,
              InventoryRequired);

    public record Deployment(
        int Id,
        DeploymentAction Action,
        int PackageId,
        PackageType PackageType,
        string Name,
        bool IgnoreMaintenanceWindows,
        bool InventoryRequired);

    public enum DeploymentsSchedulerState
    {
        Waiting,
        Running,
        Crashed
    }

    /// <summary>
    /// Loads the mandatory deployments that are not completed and not past their stop time. Each
    /// call uses its own scope, so no DbContext outlives the query.
    /// </summary>
    private async Task<List<MandatoryDeployment>> GetMandatoryDeployments(CancellationToken cancellationToken)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<IAgentDbContext>();
        var now = DateTime.UtcNow;
        var dbDeployments = dbContext.Deployments
            .Where(d => d.Availability == DeploymentAvailability.Mandatory
                && !d.Completed
                && (d.StopAt == null || d.StopAt > now))
            .Select(d => new MandatoryDeployment
            (
                d.Id,
                d.Action!.Value,
                d.PackageId,
                d.Package.Type,
                d.Package.DisplayName,
                d.IgnoreMaintenanceWindows,
                d.InventoryRequired,
                d.DeadlineAt,
                d.StopAt
            ));
        return await dbDeployments.ToListAsync(cancellationToken);
    }

    /// <summary>
    /// An on-demand deployment must have started. It is either Mandatory and before its deadline, or
    /// Available and before its stop time. When both kinds match, the higher Availability value is
    /// taken. Returns null when none match.
    /// </summary>
    private async Task<Deployment?> GetAvailableDeployment(int packageId, DeploymentAction action)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<IAgentDbContext>();
        var now = DateTime.UtcNow;
        return await dbContext.Deployments
            .Where(d => d.PackageId == packageId
                && d.Action == action
                && d.StartAt < now
                && ((d.Availability == DeploymentAvailability.Mandatory && d.DeadlineAt > now)
                    || (d.Availability == DeploymentAvailability.Available && (d.StopAt == null || d.StopAt > now))))
            .OrderByDescending(d => d.Availability)
            .Select(d => new Deployment
            (
                d.Id,
                d.Action!.Value,
                d.PackageId,
                d.Package.Type,
                d.Package.DisplayName,
                d.IgnoreMaintenanceWindows,
                d.InventoryRequired
            ))
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Failures are returned as an error Result, and any exception is logged and turned into a
    /// generic error rather than thrown.
    /// </summary>
    public async Task<Result> RunAvailableDeployment(int packageId, DeploymentAction action)
    {
        using var _ = _logger.BeginScope(new Dictionary<string, object>
        {
            ["PackageId"] = packageId,
            ["Action"] = action
        });
        _logger.LogInformation("Запрос на запуск доступного развертывания.");
        try
        {
            var deployment = await GetAvailableDeployment(packageId, action);
            if (deployment is null)
            {
                return Result.Error("Нет активных развертываний по выбранному пакету. Обновите экранные формы.");
            }
            Task<Result> runDeploymentRunnedTask;
            // OnDeploymentChanged also locks this instance, so a reload notification and an
            // on-demand request are never raised at the same time.
            lock (this)
            {
                try
                {
                    // The Running check and the subscription happen under the semaphore, so no
                    // state change can slip between them and go unobserved.
                    _semaphoreSlim.Wait();
                    if (State == DeploymentsSchedulerState.Running)
                    {
                        return Result.Error("В данный момент уже идет установка/удаление другого пакета. Повторите попытку позже.");
                    }
                    runDeploymentRunnedTask = WaitAvailableDeploymentRunned(deployment);
                }
                finally
                {
                    _semaphoreSlim.Release();
                }
                // Raised after the semaphore is released. SetResult on the loop's
                // TaskCompletionSource can run awaiting code inline, and that code may set State,
                // which waits on the same non-reentrant semaphore.
                OnAvailableDeploymentRunning(deployment);
            }
            return await runDeploymentRunnedTask;
        }
        catch(Exception ex)
        {
            _logger.LogError(ex, "При планировании запуска доступного развертывания произошла ошибка.");
            return Result.Error("При планировании запуска доступного развертывания произошла ошибка.");
        }
    }

    private void OnStateChanged(DeploymentsSchedulerState state)
    {
        StateChanged?.Invoke(this, state);
    }

    /// <summary>
    /// Ignores notifications stamped before the last reload began, since that reload's query
    /// already includes them.
    /// </summary>
    public void OnDeploymentChanged(DateTime dateTime)
    {
        lock (this)
        {
            if (_deploymentsChanged > dateTime)
            {
                return;
            }
            _logger.LogInformation("Обработка изменений в развертываниях.");
            DeploymentsChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    private void OnAvailableDeploymentRunning(Deployment deployment)
    {
        AvailableDeploymentRunning?.Invoke(this, deployment);
    }
}
