namespace Selratia.Agent.Application.Common.Interfaces.AgentService;

/// <summary>
/// Same shape as RegisterAgentDeploymentParams but carries an OS deployment ID instead.
/// </summary>
public record RegisterOsDeploymentParams(
    string Name, string Fqdn, string MacAdddress, int OsDeploymentId, int ComputerId)
    : RegisterParams(Name, Fqdn, MacAdddress);
