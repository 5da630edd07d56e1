/*
 * Base registration parameters plus the OS deployment and computer ids.
 */
namespace Selratia.Agent.Application.Common.Interfaces.AgentService;

public record RegisterOsDeploymentParams(
    string Name, string Fqdn, string MacAddress, int OsDeploymentId, int ComputerId)
    : RegisterParams(Name, Fqdn, MacAddress);
