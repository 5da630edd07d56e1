/*
 * Reports the outcome of an agent deployment back to the server by overriding the hooks of
 * BaseInstallWorker. Registration parameters combine local inventory with the deployment and
 * computer ids from DeployAgentOptions. The install process's Registered callback, Complete and
 * HandleException each map their event to an AgentDeploymentStatus and pass it to
 * SendDeploymentResult, which sends one AgentDeploymentResult through the install process's
 * resilience pipeline.
 */
using Selratia.Agent.Application.Common.Interfaces.AgentService;
using Selratia.Agent.Application.InstallProcess;
using Selratia.Agent.Domain.Enums;
using Selratia.Agent.Service.RunOptions;
using Selratia.SignalR.Contracts;
using Grpc.Core;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
using Ardalis.GuardClauses;
using Selratia.Agent.Service.Helpers;

namespace Selratia.Agent.Service
{
    public class AgentDeploymentWorker : BaseInstallWorker
    {
        /// <summary>
        /// Parsed command-line options; DeploymentId goes into registration and into every result
        /// sent, ComputerId only into registration.
        /// </summary>
        private readonly DeployAgentOptions _deployAgentOptions;
        private readonly IAgentService _agentService;

        public AgentDeploymentWorker(
            ILogger<BaseInstallWorker> logger,
            InstallProcess installProcess,
            IHostApplicationLifetime hostApplicationLifetime,
            DeployAgentOptions deployAgentOptions,
            IAgentService agentService
            )
            : base(logger, installProcess, hostApplicationLifetime)
        {
            // Guard.Against.Null throws ArgumentNullException for a null argument and otherwise
            // returns it, so both fields are never null.
            _deployAgentOptions = Guard.Against.Null(deployAgentOptions, nameof(deployAgentOptions));
            _agentService = Guard.Against.Null(agentService, nameof(agentService));

            // Set in the constructor, so the callback is in place before the host starts the
            // worker. Only Pending is reported as RequestCancelation, and every other
            // status is reported as Deployed.
            _installProcess.Registered = async (status) =>
            {
                if (status == Domain.Enums.RegistrationStatus.Pending)
                {
                    await SendDeploymentResult(AgentDeploymentStatus.RequestCancelation, "Ожидает ручного подтверждения.");
                }
                else
                {
                    // Регистрация завершена
                    await SendDeploymentResult(AgentDeploymentStatus.Deployed, "Регистрация завершена.");
                }
            };
        }

        /// <summary>
        /// The server receives the machine's name, FQDN and MAC address from Inventory, together
        /// with the deployment and computer ids given on the command line.
        /// </summary>
        protected override RegisterParams GetRegisterParam()
        {
            return new RegisterAgentDeploymentParams(
                        Inventory.GetName(),
                        Inventory.GetFQDN(),
                        Inventory.GetMacAddress(),
                        _deployAgentOptions.DeploymentId,
                        _deployAgentOptions.ComputerId
                        );
        }

        protected override async Task Complete()
        {
            // Accepted is sent with an empty description.
            await SendDeploymentResult(AgentDeploymentStatus.Accepted, "");
        }

        protected override async Task HandleException(Exception ex)
        {
            // The catch swallows any failure of the send, so HandleException itself does not
            // throw.
            try
            {
                await SendDeploymentResult(AgentDeploymentStatus.Error, ex.ToString());
            }
            catch(Exception)
            {
                // The original exception ex is logged here, not the failure of the send.
                _logger.LogError(ex, "Не удалось отправить ошибочный результат развертывания агента.");
            }
        }

        /// <summary>
        /// Every status report goes through this method, so each one is sent with the same
        /// DeploymentId.
        /// </summary>
        private async Task SendDeploymentResult(AgentDeploymentStatus status, string desc)
        {
            // Sent through the install process's resilience pipeline. InvokedOn is read inside
            // the callback, so each attempt carries its own time.
            await _installProcess.ResiliencePipeline.ExecuteAsync(async (ct) => {
                await _agentService.SendAgentDeploymentResult(
                    new AgentDeploymentResult(
                        AgentDeploymentId: _deployAgentOptions.DeploymentId,
                        InvokedOn: DateTimeOffset.Now,
                        Status: status,
                        StatusDesc: desc
                    )
                );
            });
        }
    }
}
