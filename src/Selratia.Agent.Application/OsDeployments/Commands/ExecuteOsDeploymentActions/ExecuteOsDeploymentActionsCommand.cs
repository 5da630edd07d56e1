/*
 * MediatR request carrying an OS deployment id, answered with a bool.
 */
using MediatR;

namespace Selratia.Agent.Application.OsDeployments.Commands.ExecuteOsDeploymentActions;

public record ExecuteOsDeploymentActionsCommand(int OsDeploymentId) : IRequest<bool>;
