/*
 * Name, FQDN and MAC address that both deployment parameter records extend.
 */
namespace Selratia.Agent.Application.Common.Interfaces.AgentService;

public record RegisterParams(string Name, string Fqdn, string MacAddress);
