/*
 * MediatR handler that gets a Quartz scheduler from the factory and fires the job registered under
 * LoadDeploymentsJob.ScheduleJobKey right away.
 */
namespace Selratia.Agent.Application.Deployments.Commands.ScheduleLoadDeployments;

using Ardalis.GuardClauses;
using MediatR;
using Microsoft.Extensions.Logging;
using Quartz;

public record ScheduleLoadDeploymentsCommand : IRequest;

public class ScheduleLoadDeploymentsCommandHandler(ISchedulerFactory schedulerFactory)
    : IRequestHandler<ScheduleLoadDeploymentsCommand>
{
    private readonly ISchedulerFactory _schedulerFactory = Guard.Against.Null(schedulerFactory);

    public async Task Handle(ScheduleLoadDeploymentsCommand request, CancellationToken cancellationToken)
    {
        var scheduler = await _schedulerFactory.GetScheduler(cancellationToken);

        // TriggerJob runs the stored job now, apart from its schedule, so a job must already be
        // registered under this key.
        await scheduler.TriggerJob(Jobs.LoadDeploymentsJob.ScheduleJobKey, cancellationToken);
    }
}
