/*
 * Immutable outcome of one agent deployment invocation, with status and description.
 */
namespace Selratia.Agent.Application.Common.Interfaces.AgentService;

public record AgentDeploymentResult(int AgentDeploymentId, DateTimeOffset InvokedOn, AgentDeploymentStatus Status, string StatusDesc);
