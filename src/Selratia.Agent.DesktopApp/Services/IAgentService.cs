namespace Selratia.Agent.DesktopApp.Services;

/// <summary>
/// The agent service as the desktop app sees it.
/// </summary>
public interface IAgentService
{
    Task<AgentState> GetState(CancellationToken cancellationToken = default);
}

/// <summary>
/// Only Ready lets the user work with deployments.
/// </summary>
public enum AgentState
{
    Registration,
    Rejected,
    Configuration,
    Error,
    Ready
}
