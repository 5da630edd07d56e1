/*
 * MediatR handler that turns the Uninstall flag into a DeploymentAction, starts the given
 * deployment through DeploymentsScheduler and returns the scheduler's Result unchanged.
 */
namespace Selratia.Agent.Application.Deployments.Commands.RunAvailableDeployment;

using System.Threading.Tasks;
using Ardalis.GuardClauses;
using Ardalis.Result;
using Domain.Enums;
using InstallerService;
using MediatR;
using Microsoft.Extensions.Logging;

/// <summary>
/// The response is an Ardalis Result, so the outcome comes back to the caller as a value.
/// </summary>
public record RunAvailableDeploymentCommand(int DeploymentId, bool Uninstall) : IRequest<Result>;

public class RunAvailableDeploymentCommandHandler(
    ILogger<RunAvailableDeploymentCommandHandler> logger,
    DeploymentsScheduler deploymentsScheduler)
    : IRequestHandler<RunAvailableDeploymentCommand, Result>
{
    private readonly ILogger<RunAvailableDeploymentCommandHandler> _logger = Guard.Against.Null(logger);
    private readonly DeploymentsScheduler _deploymentsScheduler = Guard.Against.Null(deploymentsScheduler);

    public async Task<Result> Handle(RunAvailableDeploymentCommand request, CancellationToken cancellationToken)
    {
        // True selects Uninstall and false selects Install, so (7, false) calls
        // RunAvailableDeployment(7, Install); the cancellation token is not forwarded.
        return await _deploymentsScheduler.RunAvailableDeployment(request.DeploymentId,
            request.Uninstall ? DeploymentAction.Uninstall : DeploymentAction.Install);
    }
}
