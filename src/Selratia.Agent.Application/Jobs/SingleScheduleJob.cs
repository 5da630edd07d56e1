/*
 * Quartz job that fires the job named by JobKeyName on demand, unless a run of it is already
 * waiting. It decides from the number of triggers the target job has and from the jobs currently
 * executing, logs either outcome, and wraps any error in JobExecutionException.
 */
using Quartz;
using Ardalis.GuardClauses;
using Microsoft.Extensions.Logging;

namespace Selratia.Agent.Application.Jobs;

[DisallowConcurrentExecution]
public class SingleScheduleJob : IJob
{
    private readonly ILogger<SingleScheduleJob> _logger;

    public SingleScheduleJob(ILogger<SingleScheduleJob> logger)
    {
        _logger = Guard.Against.Null(logger);
    }

    public string JobKeyName { private get; set; } = default!;

    public async Task Execute(IJobExecutionContext context)
    {
        var jobKey = new JobKey(JobKeyName);
        try
        {
            IScheduler scheduler = context.Scheduler;
            CancellationToken ct = context.CancellationToken;
            IReadOnlyCollection<IJobExecutionContext> jobs = await scheduler.GetCurrentlyExecutingJobs(ct);
            IReadOnlyCollection<ITrigger> triggers = await scheduler.GetTriggersOfJob(jobKey, ct);
            int triggersCount = triggers.Count;
            // Zero triggers means nothing is queued. Exactly one trigger while a job of that name
            // is executing means the run is in progress, not pending, so another is queued. Two or
            // more triggers means a run is still waiting, so this request is skipped. Names are
            // compared without the group.
            if (triggersCount == 0 || triggersCount == 1 && jobs.Any(j => j.JobDetail.Key.Name == jobKey.Name))
            {
                await scheduler.TriggerJob(jobKey, ct);
                _logger.LogInformation($"Запланирован запуск задачи '{jobKey}'.");
            }
            else
            {
                _logger.LogInformation($"Запуск задачи '{jobKey}' отменен, поскольку в очереди уже есть запланированная и еще незапущенная задача.");
            }
        }
        catch (Exception ex)
        {
            throw new JobExecutionException($"При планировании задачи '{jobKey}' произошла ошибка.", ex);
        }
    }
}
