/*
 * Connects the agent to the server's SignalR hub once registration reports it configured,
 * identifying itself with the id and secret as request headers. Each server message is mapped to a
 * MediatR request sent in a fresh DI scope, or, for inventory, to an immediate trigger of the
 * Quartz inventory job. The first connection is retried in a loop. After that, SignalR's automatic
 * reconnect takes over with a fixed delay and no limit, and the method idles until the host stops.
 */
using Ardalis.GuardClauses;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.Deployments.Commands.EvaluateDeployment;
using Selratia.Agent.Application.Deployments.Commands.EvaluateDeployments;
using Selratia.Agent.Application.Deployments.Commands.ScheduleLoadDeployments;
using Selratia.Agent.Application.DistributionPoint.Commands;
using Selratia.Agent.Application.Jobs;
using Selratia.Agent.Application.MaintenanceWindows.Commands.ReloadMaintenanceWindows;
using Selratia.Agent.Service.Helpers;
using Selratia.Agent.Service.Options;
using Selratia.SignalR.Common.Constants;
using Selratia.SignalR.Common.Models;
using Selratia.SignalR.Contracts.Agent.Requests.Commands.Application;
using Selratia.SignalR.Contracts.Agent.Requests.Commands.Application.MaintenanceWindows;
using MediatR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Quartz;

namespace Selratia.Agent.Service
{
    /// <summary>
    /// Keeps the agent connected to the server's hub "agent" once it is configured, and starts the
    /// Application's requests for the server's messages. Messages that ask for an answer get it.
    /// </summary>
    public class AgentHubWorker : BackgroundService
    {
        private readonly ILogger<AgentHubWorker> _logger;
        private readonly AgentHubOptions _options;
        private readonly IRegistration _registration;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly ISchedulerFactory _schedulerFactory;

        public AgentHubWorker(
            ILogger<AgentHubWorker> logger,
            IOptions<AgentHubOptions> options,
            IRegistration registration,
            IServiceScopeFactory serviceScopeFactory,
            ISchedulerFactory schedulerFactory)
        {
            _logger = Guard.Against.Null(logger, nameof(logger));
            _options = options.Value;
            _registration = Guard.Against.Null(registration, nameof(registration));
            _serviceScopeFactory = Guard.Against.Null(serviceScopeFactory, nameof(serviceScopeFactory));
            _schedulerFactory = Guard.Against.Null(schedulerFactory, nameof(schedulerFactory));
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Blocks until configured; the headers set below read Id and Secret from the
            // registration.
            await _registration.WaitConfigured(stoppingToken);

            await using var connection = new HubConnectionBuilder()
                .WithUrl(_options.Address, o =>
                {
                    o.Headers[Names.AgentIdName] = _registration.Id.ToString();
                    o.Headers[Names.AgentSecretName] = _registration.Secret;
                })
                .WithAutomaticReconnect(new RetryForever(_options.ReconnectDelay))
                .Build();
            // Handlers are attached before StartAsync so that messages arriving right after the
            // connection opens are not lost.
            Subscribe(connection);
            connection.Reconnected += _ =>
            {
                _logger.LogInformation("Соединение с сервером восстановлено.");
                return Task.CompletedTask;
            };

            // Automatic reconnect only covers a connection that was once established, so a failed
            // first start is retried here every ReconnectDelay; the filter lets the exception
            // escape once the host is stopping.
            while (true)
            {
                try
                {
                    await connection.StartAsync(stoppingToken);
                    _logger.LogInformation("Агент подключен к серверу {Address}.", _options.Address);
                    break;
                }
                catch (Exception ex) when (!stoppingToken.IsCancellationRequested)
                {
                    _logger.LogWarning("Не удалось подключиться к серверу {Address}: {Error}. Повторная попытка через {Delay}.",
                        _options.Address, ex.Message, _options.ReconnectDelay);
                    await Task.Delay(_options.ReconnectDelay, stoppingToken);
                }
            }
            // Keeps the method, and with it the connection, alive; when stoppingToken fires the
            // delay throws and await using disposes the connection.
            await Task.Delay(Timeout.Infinite, stoppingToken);
        }

        /// <summary>
        /// The server's messages and the requests they start.
        /// </summary>
        public void Subscribe(HubConnection connection)
        {
            // These three send no reply to the server; the message names are plain strings that
            // must match what the server sends.
            connection.On("ScheduleLoadDeployments", () => Send(new ScheduleLoadDeploymentsCommand()));
            connection.On("EvaluateDeployments", () => Send(new EvaluateDeploymentsCommand()));
            connection.On<int>("EvaluateDeployment", deploymentId => Send(new EvaluateDeploymentCommand(deploymentId)));
            // Handlers with a result type answer a server invocation; here the payload is ignored
            // and true is returned once the job is triggered, not when inventory finishes.
            connection.On<RunInventory, bool>(nameof(RunInventory), async _ =>
            {
                var scheduler = await _schedulerFactory.GetScheduler();
                await scheduler.TriggerJob(CollectInventoryJob.ScheduleJobKey);
                return true;
            });
            connection.On<UpdateMaintenanceWindowsRequest, bool>(nameof(UpdateMaintenanceWindowsRequest), async _ =>
            {
                await Send(new ReloadMaintenanceWindowsCommand());
                return true;
            });
            // Two types share this name: the SignalR contract is the incoming message, and the
            // Application type is the request sent.
            connection.On<SignalR.Contracts.Agent.RefreshRemediations>(nameof(SignalR.Contracts.Agent.RefreshRemediations),
                _ => Send(new Application.Remediations.RefreshRemediations()));
            // The live connection goes into the request along with the message's fields, and the
            // handler's CommandResult is sent back as the reply.
            connection.On<DistributionPointInstallRequest, CommandResult>(nameof(DistributionPointInstallRequest), request =>
                Send(new InstallDistributionPointRequest
                {
                    HubConnection = connection,
                    DistributionPointId = request.DistributionPointId,
                    Port = request.Port,
                    Secret = request.Secret,
                    ApiAddress = request.ApiAddress,
                    ArchiveAddress = request.ArchiveAddress
                }));
            connection.On<DistributionPointUninstallRequest, CommandResult>(nameof(DistributionPointUninstallRequest), _ =>
                Send(new UninstallDistributionPointRequest(connection)));
        }

        /// <summary>
        /// A new scope per message keeps scoped services such as the database context apart between
        /// concurrent handlers and disposes them when the request ends.
        /// </summary>
        private async Task<T> Send<T>(IRequest<T> request)
        {
            _logger.LogInformation("Команда сервера: {Request}.", request.GetType().Name);
            using var scope = _serviceScopeFactory.CreateScope();
            return await scope.ServiceProvider.GetRequiredService<ISender>().Send(request);
        }

        private async Task Send(IRequest request)
        {
            _logger.LogInformation("Команда сервера: {Request}.", request.GetType().Name);
            using var scope = _serviceScopeFactory.CreateScope();
            await scope.ServiceProvider.GetRequiredService<ISender>().Send(request);
        }

        /// <summary>
        /// Returns the delay for every attempt and never null, so SignalR never stops reconnecting;
        /// the retry context is ignored.
        /// </summary>
        private class RetryForever(TimeSpan delay) : IRetryPolicy
        {
            public TimeSpan? NextRetryDelay(RetryContext retryContext) => delay;
        }
    }
}
