namespace Selratia.Agent.Application.Common.Interfaces.OsDeploymentService;

/// <summary>
/// The actions of an OS deployment, its credentials hosts and the statuses sent back.
/// </summary>
public interface IOsDeploymentService
{
    Task<GetActionsResult> GetActions(int osDeploymentId, CancellationToken cancellationToken = default);

    Task DeleteCredentialsHosts(int osDeploymentId, IEnumerable<int> credentialsIds, CancellationToken cancellationToken = default);

    Task HandleOsDeploymentResult(HandleOsDeploymentResultParam osDeploymentResult, CancellationToken cancellationToken = default);
}
