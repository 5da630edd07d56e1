using Remediations.Contracts;
using Selratia.Agent.Application.Common.Interfaces;

namespace Selratia.Agent.Application.Remediations;

/// <summary>
/// Schedules remediation deployments as Quartz jobs; await Initialization first.
/// </summary>
public interface IRemediationsScheduler : IAsyncInitialization
{
    Task Schedule(RemediationDeploymentDto deployment, CancellationToken cancellationToken);

    Task Schedule(IEnumerable<RemediationDeploymentDto> deployments, CancellationToken cancellationToken);

    Task StopAndClear(CancellationToken cancellationToken);
}
