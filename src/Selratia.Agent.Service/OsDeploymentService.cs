/*
 * Runs the OS-deployment mode in two steps inside one try block. It first registers this computer
 * through InstallProcess, sending its name, FQDN and MAC along with the deployment and computer
 * ids. Only once that await finishes does it send ExecuteOsDeploymentActionsCommand through
 * MediatR. The command's boolean result, or any exception from either step, becomes one of the
 * three integer codes below.
 */
using Ardalis.GuardClauses;
using Selratia.Agent.Application.Common.Interfaces.AgentService;
using Selratia.Agent.Application.InstallProcess;
using Selratia.Agent.Application.OsDeployments.Commands.ExecuteOsDeploymentActions;
using Selratia.Agent.Service.Helpers;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Selratia.Agent.Service
{
    /// <summary>
    /// The OS-deployment mode: registers the computer for the deployment, then runs its actions.
    /// </summary>
    public class OsDeploymentService
    {
        /// <summary>
        /// ActionFailed separates an action that reported failure from a thrown exception, which
        /// gives Error instead.
        /// </summary>
        public const int Success = 0;
        public const int ActionFailed = 1;
        public const int Error = 2;

        private readonly ILogger<OsDeploymentService> _logger;
        private readonly InstallProcess _installProcess;
        private readonly ISender _mediator;

        public OsDeploymentService(ILogger<OsDeploymentService> logger, InstallProcess installProcess, ISender mediator)
        {
            _logger = Guard.Against.Null(logger, nameof(logger));
            _installProcess = Guard.Against.Null(installProcess, nameof(installProcess));
            _mediator = Guard.Against.Null(mediator, nameof(mediator));
        }

        /// <summary>
        /// 0 when every action ran, 1 when an action failed and the deployment may not continue, 2
        /// when registration or the run itself failed.
        /// </summary>
        public async Task<int> ExecuteAsync(int deploymentId, int computerId, CancellationToken cancellationToken)
        {
            try
            {
                _installProcess.SetResilience(true);
                await _installProcess.Install(new RegisterOsDeploymentParams(
                    Inventory.GetName(), Inventory.GetFQDN(), Inventory.GetMacAddress(), deploymentId, computerId), cancellationToken);

                _logger.LogInformation("Выполнение действий развертывания ОС {DeploymentId}...", deploymentId);
                var success = await _mediator.Send(new ExecuteOsDeploymentActionsCommand(deploymentId), cancellationToken);
                _logger.LogInformation("Развертывание ОС {DeploymentId} завершено {Result}.", deploymentId, success ? "успешно" : "с ошибкой");
                // The command's result maps directly: true gives 0 and false gives 1.
                return success ? Success : ActionFailed;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "При развертывании ОС {DeploymentId} произошла ошибка.", deploymentId);
                return Error;
            }
        }
    }
}
