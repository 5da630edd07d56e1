using Remediations.Contracts;

namespace Selratia.Agent.Application.Remediations;

/// <summary>
/// Runs the queued remediations in order within one time budget.
/// </summary>
public interface IRemediationsQueue
{
    void Enqueue(RemediationDto remediation);

    Task<List<RemediationScriptsResult>> Process(TimeSpan timeout, bool detectOnly, CancellationToken ct);
}
