/*
 * Serves the agent's local gRPC API over a named pipe for desktop clients. StartAsync creates the
 * pipe server and binds two services. One reports registration and configuration status and
 * streams ClientService messages. The other turns deployment listing and run calls into MediatR
 * requests, each in its own scope, and maps the results to protobuf. StopAsync kills the server,
 * and a new server is created on each start.
 */
using System.Threading.Channels;
using Ardalis.GuardClauses;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using GrpcDotNetNamedPipes;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.Deployments.Commands.RunAvailableDeployment;
using Selratia.Agent.Application.Deployments.Queries.GetAvailableAppDeployments;
using Selratia.Agent.Application.Deployments.Queries.GetAvailableScriptDeployments;

namespace Selratia.Agent.Service
{
    /// <summary>
    /// The local API for the desktop app, served on the named pipe while the service runs.
    /// </summary>
    public class GrpcServer : IHostedService
    {
        /// <summary>
        /// Clients must connect with this same name.
        /// </summary>
        public const string PipeName = "/tmp/SelratiaArmAgent";

        private readonly ILogger<GrpcServer> _logger;
        private readonly IRegistration _registration;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly ClientService _clientService;
        /// <summary>
        /// Null until StartAsync, which is why StopAsync uses ?.
        /// </summary>
        private NamedPipeServer _server;

        public GrpcServer(ILogger<GrpcServer> logger, IRegistration registration, IServiceScopeFactory serviceScopeFactory,
            ClientService clientService)
        {
            _logger = Guard.Against.Null(logger, nameof(logger));
            _registration = Guard.Against.Null(registration, nameof(registration));
            _serviceScopeFactory = Guard.Against.Null(serviceScopeFactory, nameof(serviceScopeFactory));
            _clientService = Guard.Against.Null(clientService, nameof(clientService));
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // Services are bound before Start so the first accepted call finds them.
            _server = new NamedPipeServer(PipeName);
            // The agent service gets the registration and ClientService directly; the deployment
            // service only gets the scope factory, since it creates a scope for each call.
            AgentService.BindService(_server.ServiceBinder, new LocalAgentService(_registration, _clientService));
            DeploymentService.BindService(_server.ServiceBinder, new LocalDeploymentService(_serviceScopeFactory));
            _server.Start();
            _logger.LogInformation("Локальный API агента доступен через {PipeName}.", PipeName);
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            // Kill ends the server at once, open message streams included; the token is not used.
            _server?.Kill();
            return Task.CompletedTask;
        }

        private class LocalAgentService(IRegistration registration, ClientService clientService) : AgentService.AgentServiceBase
        {
            /// <summary>
            /// Statuses are cast by numeric value with no shift, unlike the nullable enums in the
            /// deployment mappings below.
            /// </summary>
            public override Task<GetAgentStateResponse> GetAgentState(Empty request, ServerCallContext context)
                => Task.FromResult(new GetAgentStateResponse
                {
                    RegistrationStatus = (RegistrationStatus)registration.RegistrationStatus,
                    ConfigurationStatus = (ConfigurationStatus)registration.ConfigurationStatus
                });

            /// <summary>
            /// Each caller subscribes separately. The Rx callback only writes to an unbounded
            /// channel, so it never waits for the pipe. The loop ends when the client cancels, and
            /// the subscription is disposed.
            /// </summary>
            public override async Task GetMessages(Empty request, IServerStreamWriter<ClientMessage> responseStream, ServerCallContext context)
            {
                var messages = Channel.CreateUnbounded<ClientMessage>();
                using var subscription = clientService.Messages.Subscribe(m => messages.Writer.TryWrite(m));
                await foreach (var message in messages.Reader.ReadAllAsync(context.CancellationToken))
                {
                    await responseStream.WriteAsync(message);
                }
            }
        }

        private class LocalDeploymentService(IServiceScopeFactory serviceScopeFactory) : DeploymentService.DeploymentServiceBase
        {
            /// <summary>
            /// The scope is disposed once the handler returns, so scoped services live for one call
            /// only.
            /// </summary>
            private async Task<T> Send<T>(IRequest<T> request, CancellationToken cancellationToken)
            {
                using var scope = serviceScopeFactory.CreateScope();
                return await scope.ServiceProvider.GetRequiredService<ISender>().Send(request, cancellationToken);
            }

            public override async Task<GetAvailableAppDeploymentsResponse> GetAvailableAppDeployments(Empty request, ServerCallContext context)
            {
                var result = await Send(new GetAvailableAppDeploymentsQuery(), context.CancellationToken);
                var response = new GetAvailableAppDeploymentsResponse();
                // A null Action or DetectionStatus becomes Unspecified. Other values are shifted
                // by one because Unspecified takes 0 on the protobuf side, so domain value 0
                // becomes 1. Null strings become empty, as protobuf string fields reject null.
                response.Deployments.AddRange(result.Deployments.Select(d => new GetAvailableAppDeploymentsResponse.Types.Deployment
                {
                    Availability = (DeploymentAvailability)d.Availability,
                    Action = d.Action is null ? DeploymentAction.Unspecified : (DeploymentAction)((int)d.Action + 1),
                    Package = new GetAvailableAppDeploymentsResponse.Types.Package
                    {
                        Id = d.Package.Id,
                        AppName = d.Package.AppName ?? string.Empty,
                        AppVendor = d.Package.AppVendor ?? string.Empty,
                        AppVersion = d.Package.AppVersion ?? string.Empty,
                        DetectionStatus = d.Package.DetectionStatus is null
                            ? PackageDetectionStatus.Unspecified
                            : (PackageDetectionStatus)((int)d.Package.DetectionStatus + 1)
                    }
                }));
                return response;
            }

            public override async Task<GetAvailableScriptDeploymentsResponse> GetAvailableScriptDeployments(Empty request, ServerCallContext context)
            {
                var result = await Send(new GetAvailableScriptDeploymentsQuery(), context.CancellationToken);
                var response = new GetAvailableScriptDeploymentsResponse();
                // Same mapping as the app list, without Action or detection status; Availability
                // is again cast unchanged.
                response.Deployments.AddRange(result.Deployments.Select(d => new GetAvailableScriptDeploymentsResponse.Types.Deployment
                {
                    Availability = (DeploymentAvailability)d.Availability,
                    Package = new GetAvailableScriptDeploymentsResponse.Types.Package
                    {
                        Id = d.Package.Id,
                        Name = d.Package.Name ?? string.Empty,
                        Commentary = d.Package.Commentary ?? string.Empty
                    }
                }));
                return response;
            }

            public override async Task<RunResponse> Run(RunRequest request, ServerCallContext context)
            {
                var result = await Send(new RunAvailableDeploymentCommand(request.PackageId, request.Uninstall), context.CancellationToken);
                // Errors are joined with single spaces, so errors "a" and "b" reach the client as
                // "a b".
                return new RunResponse { Error = result.IsSuccess ? null : string.Join(" ", result.Errors) };
            }
        }
    }
}
