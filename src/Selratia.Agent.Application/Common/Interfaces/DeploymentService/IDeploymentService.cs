using Selratia.Agent.Application.Common.Interfaces.InstallerService;

namespace Selratia.Agent.Application.Common.Interfaces.DeploymentService;

/// <summary>
/// The deployments the server assigns to this computer, and the results sent back for them.
/// </summary>
public interface IDeploymentService
{
    Task<GetDeploymentsResult> GetDeployments(CancellationToken cancellationToken = default);

    Task SendResult(int deploymentId, bool uninstall, InstallerPackageResult result, CancellationToken cancellationToken = default);
}
