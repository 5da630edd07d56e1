/*
 * Starts deployment processing once the agent is configured. It sends the load-deployments
 * scheduling request and triggers the Quartz remediations init job. It then initialises the
 * deployments scheduler, retrying every minute, and gives the rest of the service's life to the
 * scheduler's Process.
 */
using Ardalis.GuardClauses;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.Deployments.Commands.ScheduleLoadDeployments;
using Selratia.Agent.Application.InstallerService;
using Selratia.Agent.Application.Remediations;
using Selratia.Agent.Service.Helpers;
using MediatR;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Selratia.Agent.Service
{
    /// <summary>
    /// Once the agent is configured: loads its deployments and remediations, then runs the
    /// deployments scheduler until the service stops.
    /// </summary>
    public class DeploymentWorker : BackgroundService
    {
        private readonly ILogger<DeploymentWorker> _logger;
        private readonly DeploymentsScheduler _deploymentsScheduler;
        private readonly IRegistration _registration;
        private readonly ISender _mediator;
        private readonly ISchedulerFactory _schedulerFactory;

        public DeploymentWorker(
            ILogger<DeploymentWorker> logger,
            DeploymentsScheduler deploymentsScheduler,
            IRegistration registration,
            ISender mediator,
            ISchedulerFactory schedulerFactory)
        {
            _logger = Guard.Against.Null(logger, nameof(logger));
            _deploymentsScheduler = Guard.Against.Null(deploymentsScheduler, nameof(deploymentsScheduler));
            _registration = Guard.Against.Null(registration, nameof(registration));
            _mediator = Guard.Against.Null(mediator, nameof(mediator));
            _schedulerFactory = Guard.Against.Null(schedulerFactory, nameof(schedulerFactory));
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            await _registration.WaitConfigured(stoppingToken);
            await _mediator.Send(new ScheduleLoadDeploymentsCommand(), stoppingToken);
            var scheduler = await _schedulerFactory.GetScheduler(stoppingToken);
            // TriggerJob only hands the job to Quartz; this method does not wait for it to run.
            await scheduler.TriggerJob(InitRemediationsJob.Key, stoppingToken);

            // Only Init is retried; an exception from the request or trigger above ends
            // ExecuteAsync.
            while (true)
            {
                try
                {
                    await _deploymentsScheduler.Init(stoppingToken);
                    break;
                }
                catch (Exception ex) when (!stoppingToken.IsCancellationRequested)
                {
                    _logger.LogError(ex, "Не удалось получить окна обслуживания. Повторная попытка через минуту.");
                    // Observes stoppingToken, so a stop during the wait ends the method at once;
                    // the filter above also lets exceptions through once stopping has begun.
                    await Task.Delay(TimeSpan.FromMinutes(1), stoppingToken);
                }
            }
            // Reached only after Init has succeeded, and receives the same stopping token.
            await _deploymentsScheduler.Process(stoppingToken);
        }
    }
}
