namespace Selratia.Agent.Service.Options;

/// <summary>
/// How the agent reaches the server's hub (section "AgentHub").
/// </summary>
public class AgentHubOptions
{
    public const string Section = "AgentHub";

    /// <summary>
    /// Address of the hub "agent", e.g. http://server:5302/agent.
    /// </summary>
    public string Address { get; set; }

    /// <summary>
    /// Pause before a lost or refused connection is tried again.
    /// </summary>
    public TimeSpan ReconnectDelay { get; set; } = TimeSpan.FromSeconds(30);
}
