/*
 * Turns remediation deployments into Quartz jobs and triggers in the "remediations" group. Each
 * job runs ApplyingRemediationJob with the deployment id, pack id and detect-only flag as string
 * job data. The constructor starts fetching the Quartz scheduler asynchronously, so callers must
 * await Initialization before scheduling or clearing; until then, the Scheduler property throws.
 * Manual deployments are skipped, and triggers that would never fire are dropped with a warning.
 */
using Ardalis.GuardClauses;
using Selratia.Agent.Application.Common.Interfaces;
using Microsoft.Extensions.Logging;
using Quartz;
using Quartz.Impl.Matchers;
using Remediations.Contracts;

namespace Selratia.Agent.Application.Remediations;

public class RemediationsScheduler : IRemediationsScheduler, IAsyncInitialization
{
    private const string Group = "remediations";
    private IScheduler? _scheduler;
    private readonly ILogger<RemediationsScheduler> _logger;
    private readonly ISchedulerFactory _schedulerFactory;

    public Task Initialization { get; }

    /// <summary>
    /// _scheduler stays null until AsyncInit finishes; this property throws instead of handing out
    /// null.
    /// </summary>
    private IScheduler Scheduler => _scheduler ?? throw new InvalidOperationException("Await Initialization before use");

    public RemediationsScheduler(ILogger<RemediationsScheduler> logger, ISchedulerFactory schedulerFactory)
    {
        _logger = logger;
        _schedulerFactory = schedulerFactory;
        // Started here but not awaited, so a fault from GetScheduler surfaces only when
        // Initialization is awaited.
        Initialization = AsyncInit();
    }

    public async Task Schedule(RemediationDeploymentDto deployment, CancellationToken cancellationToken)
    {
        // Manual deployments return early because CreateJobAndTrigger throws for them.
        if (deployment.ScheduleType == RemediationScheduleType.Manual) return;

        var (job, trigger) = CreateJobAndTrigger(deployment);
        if (trigger == null) return;

        await Scheduler.ScheduleJob(job, trigger, cancellationToken);
    }

    /// <summary>
    /// Планирование нескольких ремедиаций в одном вызове
    /// </summary>
    /// <param name="deployments"></param>
    /// <param name="cancellationToken"></param>
    public async Task Schedule(IEnumerable<RemediationDeploymentDto> deployments, CancellationToken cancellationToken)
    {
        // Uses the same filtering as the single overload, then maps each job to a set holding its
        // one trigger.
        var jobs = deployments.Where(d => d.ScheduleType != RemediationScheduleType.Manual)
            .Select(CreateJobAndTrigger)
            .Where(jt => jt.Trigger != null) // проигнорирует триггеры, которые никогда не сработают
            .ToDictionary(k => k.Job, v => (IReadOnlyCollection<ITrigger>)new HashSet<ITrigger>() { v.Trigger! });

        // With replace set to true, jobs and triggers whose keys already exist are overwritten
        // instead of causing a failure.
        await Scheduler.ScheduleJobs(jobs, true, cancellationToken);
    }

    public async Task StopAndClear(CancellationToken cancellationToken)
    {
        // Only jobs in the remediations group are deleted, along with their triggers;
        // InitRemediationsJob's key lives in the default group and is not touched.
        var allJobKeys = await Scheduler.GetJobKeys(GroupMatcher<JobKey>.GroupEquals(Group), cancellationToken);
        await Scheduler.DeleteJobs(allJobKeys, cancellationToken);
    }

    private (IJobDetail Job, ITrigger? Trigger) CreateJobAndTrigger(RemediationDeploymentDto d)
    {
        // The same name_id string names both the job and its trigger within the group; for
        // example, name "Disk" with id 7 gives "Disk_7".
        var id = $"{d.Name}_{d.Id}";
        using var _ = _logger.BeginScope("{jobTriggerId}", id);
        var t = TriggerBuilder.Create().WithIdentity(id, Group);
        switch (d.ScheduleType)
        {
            case RemediationScheduleType.RunOnce:
                // A start missed by more than the misfire threshold is dropped, so a refresh or
                // restart after the run does not run it again.
                t = t.StartAt(MakeStartTime(d))
                    .WithSimpleSchedule(b => b.WithMisfireHandlingInstructionNextWithRemainingCount());
                break;
            case RemediationScheduleType.Calendar:
                // A Calendar deployment without a cron expression throws ArgumentNullException,
                // which escapes both Schedule overloads.
                Guard.Against.Null(d.CronExpression);
                // DoNothing skips missed cron fires and waits for the next match. StartAt and
                // EndAt bound the recurrence to the deployment's window.
                t = t.WithCronSchedule(d.CronExpression, b => b.WithMisfireHandlingInstructionDoNothing())
                    .StartAt(MakeStartTime(d))
                    .EndAt(MakeEndTime(d));
                break;
            case RemediationScheduleType.Manual:
                // Unreachable from the Schedule overloads, which filter Manual out first.
                throw new ArgumentException("No scheduling for manual deployments");
        }

        // StoreDurably(false) lets Quartz drop the job once no trigger refers to it. The job data
        // values are strings that ApplyingRemediationJob's setters parse.
        var job = JobBuilder.Create<ApplyingRemediationJob>()
            .WithIdentity(id, Group)
            .UsingJobData("DeploymentId", $"{d.Id}")
            .UsingJobData("PackId", $"{d.PackId}")
            .UsingJobData("DetectOnly", $"{d.DetectOnly}")
            .StoreDurably(false)
            .Build();

        var trigger = t.ForJob(job).Build();
        // Asking for the first fire time after one second before the start tests whether the
        // trigger fires at all. For example, a cron with no match between StartAt and StopAt gives
        // null. A RunOnce start already in the past still returns that start, and the misfire rule
        // above handles it.
        var futureFireTime = trigger.GetFireTimeAfter(trigger.StartTimeUtc.AddSeconds(-1));
        if (!futureFireTime.HasValue)
        {
            _logger.LogWarning("The trigger will never fire");
            return (job, null);
        }

        return (job, trigger);
    }

    /// <summary>
    /// окончание выполнения расписания для повторяющихся ремедиаций
    /// </summary>
    /// <param name="d"></param>
    /// <returns></returns>
    private static DateTimeOffset MakeEndTime(RemediationDeploymentDto d) => d.StopAt;

    /// <summary>
    /// начало выполнения расписания для однократных и повторяющихся ремедиаций
    /// </summary>
    /// <param name="d"></param>
    /// <returns></returns>
    private static DateTimeOffset MakeStartTime(RemediationDeploymentDto d) => d.StartAt;

    /// <summary>
    /// асинхронно получает планировщик
    /// </summary>
    /// <returns></returns>
    private async Task AsyncInit()
    {
        _scheduler ??= await _schedulerFactory.GetScheduler();
    }
}
