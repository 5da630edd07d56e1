/*
 * Quartz job that asks MediatR to refresh remediations, logging and swallowing any failure so the
 * run always ends normally.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Selratia.Agent.Application.Remediations;

/// <summary>
/// Выполняет обновление ремедиаций
/// </summary>
[DisallowConcurrentExecution]
public class InitRemediationsJob : IJob
{
    /// <summary>
    /// Static key in Quartz's default group, so other code can refer to this job without building
    /// the key itself.
    /// </summary>
    public static readonly JobKey Key = new("InitRemediations");

    private readonly ILogger<InitRemediationsJob> _logger;
    private readonly IMediator _mediator;

    public InitRemediationsJob(ILogger<InitRemediationsJob> logger, IMediator mediator)
    {
        _logger = logger;
        _mediator = mediator;
    }

    public async Task Execute(IJobExecutionContext context)
    {
        try
        {
            await _mediator.Send(new RefreshRemediations(), context.CancellationToken);
        }
        catch (Exception ex)
        {
            // Nothing is rethrown, cancellation included, so Quartz never records this run as
            // failed.
            _logger.LogError(ex, "Initial remediations refresh has failed");
        }
    }
}
