/*
 * Base registration parameters plus the agent deployment and computer ids.
 */
namespace Selratia.Agent.Application.Common.Interfaces.AgentService;

public record RegisterAgentDeploymentParams(
    string Name, string Fqdn, string MacAddress, int AgentDeploymentId, int ComputerId)
    : RegisterParams(Name, Fqdn, MacAddress);
