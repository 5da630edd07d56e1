/*
 * MediatR handler for a command with no parameters that calls Force with no deployment id on the
 * evaluation cycle scheduler, then completes at once.
 */
namespace Selratia.Agent.Application.Deployments.Commands.EvaluateDeployments;

using Ardalis.GuardClauses;
using MediatR;
using InstallerService;
using Microsoft.Extensions.Logging;

public record EvaluateDeploymentsCommand : IRequest { }

public class EvaluateDeploymentsCommandHandler(
    ILogger<EvaluateDeploymentsCommandHandler> logger,
    EvaluationCycleScheduler evaluationCycleScheduler)
    : IRequestHandler<EvaluateDeploymentsCommand>
{
    private readonly ILogger<EvaluateDeploymentsCommandHandler> _logger = Guard.Against.Null(logger);
    private readonly EvaluationCycleScheduler _evaluationCycleScheduler = Guard.Against.Null(evaluationCycleScheduler);

    public Task Handle(EvaluateDeploymentsCommand request, CancellationToken cancellationToken)
    {
        // The parameterless Force overload is used, in contrast to the single-deployment command
        // that passes an id; the cancellation token is not forwarded.
        _evaluationCycleScheduler.Force();
        return Task.CompletedTask;
    }
}
