/*
 * Handles RefreshRemediations in order: it fetches the current deployments over gRPC, waits for
 * the scheduler's asynchronous setup, deletes every job in the remediations group, and schedules
 * the fetched deployments.
 */
using MediatR;
using Microsoft.Extensions.Logging;

namespace Selratia.Agent.Application.Remediations;

public class RefreshRemediationsHandler : IRequestHandler<RefreshRemediations>
{
    private readonly ILogger<RefreshRemediationsHandler> _logger;
    private readonly IRemediationsGrpcClient _grpc;
    private readonly IRemediationsScheduler _scheduler;

    public RefreshRemediationsHandler(ILogger<RefreshRemediationsHandler> logger, IRemediationsGrpcClient grpc,
        IRemediationsScheduler scheduler)
    {
        _logger = logger;
        _grpc = grpc;
        _scheduler = scheduler;
    }

    public async Task Handle(RefreshRemediations request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Refresh remediations");
        // Deployments are fetched before any job is deleted, so a failed fetch leaves the current
        // schedule untouched.
        var deployments = await _grpc.GetDeployments(cancellationToken);
        await _scheduler.Initialization;
        await _scheduler.StopAndClear(cancellationToken);
        await _scheduler.Schedule(deployments, cancellationToken);
    }
}
