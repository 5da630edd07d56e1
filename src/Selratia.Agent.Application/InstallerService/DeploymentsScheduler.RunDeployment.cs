/*
 * Runs one assigned deployment from start to end inside a logging scope. It marks the scheduler
 * Running and announces the deployment, collecting inventory first if the deployment asks for it.
 * It then initializes the installer, installs or uninstalls the package, sends the result to the
 * server and marks the stored deployment completed with its status. Finally it raises
 * DeploymentRunned and returns to Waiting. Database and mediator work uses scopes created for each
 * use, because the scheduler itself is registered as a singleton.
 */
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.Common.Interfaces.InstallerService;
using Selratia.Agent.Application.Inventory.Commands.CollectInventory;
using Selratia.Agent.Domain.Contracts.ClientCommunication;
using Selratia.Agent.Domain.Enums;

using MediatR;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Selratia.Agent.Application.InstallerService;

public partial class DeploymentsScheduler
{
    /// <summary>
    /// Runs one deployment and returns the waiter for the next on-demand request. The waiter is
    /// made while the state is Running, so a request raised during the run is refused rather than
    /// lost. Failures propagate to Process, which marks the scheduler Crashed.
    /// </summary>
    private async Task<Task<Deployment>> RunDeployment(Deployment deployment, CancellationToken cancellationToken)
    {
        using var _ = _logger.BeginScope(new Dictionary<string, object>
        {
            ["DeploymentId"] = deployment.Id,
            ["PackageId"] = deployment.PackageId,
            ["Action"] = deployment.Action
        });
        State = DeploymentsSchedulerState.Running;
        // Created only after State is Running, so the waiter exists for the whole run; it is
        // handed back to the caller at the end.
        var nextAvailableDeploymentRunning = WaitAvailableDeploymentRunning();
        _currentDeployment.OnNext(new CurrentDeploymentChangeMessage(deployment.Action, deployment.PackageType, deployment.Name));
        _logger.LogInformation("Запуск развертывания '{Name}'.", deployment.Name);

        if (deployment.InventoryRequired)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            await scope.ServiceProvider.GetRequiredService<ISender>().Send(new CollectInventoryCommand(), cancellationToken);
        }

        // Initialize is called before every package, not only the first, which meets the
        // installer's rule that it runs before any package.
        await _installerService.Initialize();
        var uninstall = deployment.Action == DeploymentAction.Uninstall;
        InstallerPackageResult result = uninstall
            ? await _installerService.UninstallPackage(deployment.PackageId, cancellationToken)
            : await _installerService.InstallPackage(deployment.PackageId, cancellationToken);
        _logger.LogInformation("Развертывание '{Name}' завершено со статусом {Status}.", deployment.Name, result.Status);

        // The result goes to the server before the local row is updated. If sending throws, the
        // stored deployment stays not completed, and the state stays Running.
        await _deploymentService.SendResult(deployment.Id, uninstall, result, cancellationToken);

        using (var scope = _serviceScopeFactory.CreateScope())
        {
            var dbContext = scope.ServiceProvider.GetRequiredService<IAgentDbContext>();
            var stored = await dbContext.Deployments.FirstOrDefaultAsync(d => d.Id == deployment.Id, cancellationToken);
            // A deployment that is no longer stored locally is skipped without error, although the
            // server has already received its result.
            if (stored is not null)
            {
                stored.Completed = true;
                stored.LastStatus = result.Status;
                await dbContext.SaveChangesAsync(cancellationToken);
            }
        }

        DeploymentRunned?.Invoke(this, deployment);
        State = DeploymentsSchedulerState.Waiting;
        return nextAvailableDeploymentRunning;
    }
}
