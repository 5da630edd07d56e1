/*
 * Quartz job that runs one remediation pack deployment. It fetches the pack over gRPC, caches each
 * remediation's detection script and optional remediation script, and queues the remediations by
 * ascending Order. The queue is then processed within the pack's timeout in minutes, and the
 * results are reported for the deployment. Any failure is logged and reported as a result carrying
 * only the deployment id. The attribute keeps Quartz from running two executions of the same job
 * detail at once.
 */
using Microsoft.Extensions.Logging;
using Quartz;
using Remediations.Contracts;

namespace Selratia.Agent.Application.Remediations;

/// <summary>
/// Исполняет ремедиацию в контексте Quartz
/// </summary>
[DisallowConcurrentExecution]
public class ApplyingRemediationJob : IJob
{
    private readonly ILogger<ApplyingRemediationJob> _logger;
    private readonly IScriptsCache _cache;
    private readonly IRemediationsGrpcClient _grpcClient;
    private readonly IRemediationsQueue _queue;
    /// <summary>
    /// Set from the context at the start of Execute so CacheScript can use it without a parameter;
    /// it is default until then.
    /// </summary>
    private CancellationToken _ct;

    /// <summary>
    /// These write-only properties match the DeploymentId, PackId and DetectOnly job-data keys
    /// written as strings by RemediationsScheduler. They are parsed on assignment, so a non-numeric
    /// id or non-boolean text throws FormatException there.
    /// </summary>
    public string PackId
    {
        set => _packId = int.Parse(value);
    }

    public string DeploymentId
    {
        set => _deploymentId = int.Parse(value);
    }

    public string DetectOnly
    {
        set => _detectOnly = Boolean.Parse(value);
    }

    private int _packId;
    private int _deploymentId;
    private bool _detectOnly;

    public ApplyingRemediationJob(ILogger<ApplyingRemediationJob> logger, IScriptsCache cache,
        IRemediationsGrpcClient grpcClient, IRemediationsQueue queue)
    {
        _logger = logger;
        _cache = cache;
        _grpcClient = grpcClient;
        _queue = queue;
    }

    public async Task Execute(IJobExecutionContext context)
    {
        using var _ = _logger.BeginScope("{remediationPackId} {deploymentId}", _packId, _deploymentId);
        _ct = context.CancellationToken;

        try
        {
            var pack = await _grpcClient.GetPack(_packId, _ct);
            // цепочка ремедиаций в заданном порядке
            foreach (var r in pack.Remediations.OrderBy(r => r.Order))
            {
                // Every script is cached before the queue runs, so a cache failure aborts the
                // whole pack before any script executes.
                await CacheScript(r.DetectionScript);
                if (r.RemediationScript != null) await CacheScript(r.RemediationScript);
                _queue.Enqueue(r);
            }

            // исполнение с учетом таймаута
            var res = await _queue.Process(TimeSpan.FromMinutes(pack.Timeout), _detectOnly, _ct);
            // Process shares the timeout across the queue: with pack.Timeout = 10, a first
            // remediation taking 7 minutes leaves 3 for the next one.
            await _grpcClient.SendDeploymentResult(new RemediationDeploymentResult()
            {
                DeploymentId = _deploymentId,
                Results = res
            }, _ct);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Applying remediation has failed");
            // Results is left unset, so the server receives the deployment id alone. If this send
            // also throws, the exception escapes Execute and the debug line below is skipped.
            await _grpcClient.SendDeploymentResult(new RemediationDeploymentResult()
            {
                DeploymentId = _deploymentId
            }, _ct);
        }

        _logger.LogDebug("Job {jobKey}, next fire @ {jobNextFireTime:o}", context.JobDetail.Key,
            context.NextFireTimeUtc);
    }

    private async Task CacheScript(ScriptDataDto scriptData)
    {
        using var _ = _logger.BeginScope("{scriptId}", scriptData.Id);
        var path = await _cache.Add(scriptData, _ct);
        // A null path means the cache could not resolve exactly one file for the id. Throwing
        // sends control to the catch in Execute, which reports the failure.
        if (path == null)
        {
            _logger.LogError("Failed to add the script to the cache");
            throw new InvalidOperationException("Failed to add the script to the cache");
        }
    }
}
