/*
 * Quartz job that sends a CollectInventoryCommand through MediatR each time it fires, using the
 * command's default empty resilience pipeline. DisallowConcurrentExecution keeps two runs of this
 * job from overlapping.
 */
using Selratia.Agent.Application.Inventory.Commands.CollectInventory;
using Quartz;
using Ardalis.GuardClauses;

namespace Selratia.Agent.Application.Jobs;

[DisallowConcurrentExecution]
public class CollectInventoryJob : IJob
{
    public static readonly JobKey Key = new("CollectInventory");
    public static readonly JobKey ScheduleJobKey = new("ScheduleCollectInventory");
    public static readonly TriggerKey RegularTriggerKey = new("RegularScheduleCollectInventory");
    private readonly MediatR.ISender _mediator;

    public CollectInventoryJob(MediatR.ISender mediator)
    {
        _mediator = Ardalis.GuardClauses.Guard.Against.Null(mediator);
    }

    public async Task Execute(IJobExecutionContext context)
    {
        try
        {
            await _mediator.Send(new CollectInventoryCommand());
        }
        catch (Exception ex)
        {
            // Wrapped without refire flags, so Quartz records the failure but does not rerun this
            // firing.
            throw new JobExecutionException(ex);
        }
    }
}
