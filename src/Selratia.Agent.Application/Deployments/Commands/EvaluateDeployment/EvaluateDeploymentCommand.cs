/*
 * MediatR handler that asks the evaluation cycle scheduler to force evaluation of one deployment
 * by id, then completes at once without awaiting any result.
 */
namespace Selratia.Agent.Application.Deployments.Commands.EvaluateDeployment;

using Ardalis.GuardClauses;
using InstallerService;
using MediatR;
using Microsoft.Extensions.Logging;

public record EvaluateDeploymentCommand(int DeploymentId) : IRequest;

public class EvaluateDeploymentCommandHandler(
    ILogger<EvaluateDeploymentCommandHandler> logger,
    EvaluationCycleScheduler evaluationCycleScheduler)
    : IRequestHandler<EvaluateDeploymentCommand>
{
    private readonly ILogger<EvaluateDeploymentCommandHandler> _logger = Guard.Against.Null(logger);
    private readonly EvaluationCycleScheduler _evaluationCycleScheduler = Guard.Against.Null(evaluationCycleScheduler);

    public Task Handle(EvaluateDeploymentCommand request, CancellationToken cancellationToken)
    {
        // The task is already completed when Force returns, and the cancellation token is not
        // passed on.
        _evaluationCycleScheduler.Force(request.DeploymentId);
        return Task.CompletedTask;
    }
}
