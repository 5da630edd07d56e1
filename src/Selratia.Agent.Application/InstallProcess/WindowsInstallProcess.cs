/*
 * Installs the agent on Windows using only the base steps, so configuration after registration
 * consists of the inventory step alone.
 */
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.Common.Interfaces.AgentService;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Quartz;

namespace Selratia.Agent.Application.InstallProcess
{
    public class WindowsInstallProcess : InstallProcess
    {
        /// <summary>
        /// All dependencies go to the base unchanged, and no steps are added to ConfigureSteps.
        /// </summary>
        public WindowsInstallProcess(
            ILogger<InstallProcess> logger,
            IRegistration registration,
            IOptions<InstallationOptions> options,
            IAgentService agentService,
            ISender mediator,
            ISchedulerFactory schedulerFactory,
            IServiceScopeFactory serviceScopeFactory)
            : base(logger, registration, options, agentService, mediator, schedulerFactory, serviceScopeFactory)
        {

        }
    }
}
