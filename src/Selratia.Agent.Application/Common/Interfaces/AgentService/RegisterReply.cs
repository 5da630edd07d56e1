/*
 * Registration reply carrying the agent id, secret and an accepted flag.
 */
namespace Selratia.Agent.Application.Common.Interfaces.AgentService;

public record RegisterReply(int AgentId, string Secret, bool Accepted);
