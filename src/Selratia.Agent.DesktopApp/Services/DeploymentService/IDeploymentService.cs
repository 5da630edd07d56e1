namespace Selratia.Agent.DesktopApp.Services.DeploymentService;

/// <summary>
/// The deployments the user may run, and running them through the agent.
/// </summary>
public interface IDeploymentService
{
    Task<GetAvailableAppDeploymentsResult> GetAvailableAppDeployments(CancellationToken cancellationToken = default);

    Task<GetAvailableScriptDeploymentsResult> GetAvailableScriptDeployments(CancellationToken cancellationToken = default);

    /// <summary>
    /// Null when the agent ran it; otherwise the agent's error text.
    /// </summary>
    Task<string> Run(int packageId, bool uninstall);
}
