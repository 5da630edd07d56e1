/*
 * Runs the agent's local gRPC API on a named pipe inside the test host and calls it as an outside
 * client would. The first test reads the available deployments, runs a package that has no
 * deployment and follows the message stream. The second test drives the desktop app's AgentService
 * through each combination of registration and configuration state. Method builds a descriptor
 * from service and method names with protobuf marshallers, so no generated client is needed. Each
 * test starts GrpcServer by hand and stops it in a finally block, which frees the pipe even when
 * an assertion fails.
 */
extern alias desktop;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using GrpcDotNetNamedPipes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Selratia.Agent.Application.Common.Interfaces;
using desktop::Selratia.Agent.DesktopApp.Services;
using Selratia.Agent.Service;
using static Selratia.Agent.Tests.Infrastructure.LoadDeploymentsJobTests;
using Enums = Selratia.Agent.Domain.Enums;
using Messages = Selratia.Agent.Domain.Contracts.ClientCommunication;

namespace Selratia.Agent.Tests.Service;

/// <summary>
/// The local API as a short client sees it over the named pipe.
/// </summary>
public class LocalApiTests
{
    /// <summary>
    /// One channel serves every call in the class; the dot names the local machine.
    /// </summary>
    private static readonly NamedPipeChannel Channel = new(".", GrpcServer.PipeName);

    /// <summary>
    /// Requests are only ever serialized, so their parser throws; responses are parsed with the
    /// given MessageParser, and each service name gets the LocalApi prefix.
    /// </summary>
    private static Method<TRequest, TResponse> Method<TRequest, TResponse>(string service, string name, MessageParser<TResponse> parser,
        MethodType type = MethodType.Unary) where TRequest : class, IMessage where TResponse : class, IMessage<TResponse>
        => new(type, $"LocalApi.{service}", name, Marshallers.Create<TRequest>(m => m.ToByteArray(), _ => throw new NotSupportedException()),
            Marshallers.Create(m => m.ToByteArray(), parser.ParseFrom));

    /// <summary>
    /// A missing request is sent as Empty; typing the method over IMessage lets any protobuf
    /// message be passed.
    /// </summary>
    private static Task<TResponse> Call<TResponse>(string service, string name, MessageParser<TResponse> parser, IMessage? request = null)
        where TResponse : class, IMessage<TResponse>
        => Channel.AsyncUnaryCall(Method<IMessage, TResponse>(service, name, parser), null, new CallOptions(), request ?? new Empty()).ResponseAsync;

    [Fact]
    public async Task AnswersTheAgentsDeploymentsAndItsMessages()
    {
        var server = new FakeServer();
        var machine = new FakeCommandService();
        // With pkg2 installed, deployment 2 must report Installed and keep its Uninstall action.
        machine.Installed.Add("pkg2");
        server.Deployments = new()
        {
            Deployments =
            [
                Deployment(2, 2, availability: Enums.DeploymentAvailability.Available, action: Enums.DeploymentAction.Uninstall),
                Deployment(3, 3, availability: Enums.DeploymentAvailability.Available, script: true),
            ]
        };
        using var host = await TestHost.Start(server, machine);
        await RunJob(host);
        // The same ClientService is handed to the server and used below to push a message into the
        // open stream.
        var clients = ActivatorUtilities.CreateInstance<ClientService>(host.Services);
        var grpcServer = new GrpcServer(NullLogger<GrpcServer>.Instance, host.Services.GetRequiredService<IRegistration>(),
            host.Services.GetRequiredService<IServiceScopeFactory>(), clients);
        await grpcServer.StartAsync(default);
        try
        {
            var app = Assert.Single((await Call("DeploymentService", "GetAvailableAppDeployments", GetAvailableAppDeploymentsResponse.Parser)).Deployments);
            Assert.Equal((2, DeploymentAvailability.Available, DeploymentAction.Uninstall, PackageDetectionStatus.Installed, "App 2"),
                (app.Package.Id, app.Availability, app.Action, app.Package.DetectionStatus, app.Package.AppName));
            var script = Assert.Single((await Call("DeploymentService", "GetAvailableScriptDeployments", GetAvailableScriptDeploymentsResponse.Parser)).Deployments);
            Assert.Equal((3, "script3", "c"), (script.Package.Id, script.Package.Name, script.Package.Commentary));

            // Package 9 has no deployment, so Run answers with an error text instead of failing
            // the call.
            var run = await Call("DeploymentService", "Run", RunResponse.Parser, new RunRequest { PackageId = 9 });
            Assert.Contains("Нет активных развертываний", run.Error);

            // A lost message fails the test at the deadline instead of hanging the run.
            using var deadline = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            using var messages = Channel.AsyncServerStreamingCall(Method<IMessage, ClientMessage>("AgentService", "GetMessages", ClientMessage.Parser,
                MethodType.ServerStreaming), null, new CallOptions(cancellationToken: deadline.Token), new Empty());
            var received = new List<ClientMessage>();
            // GetMessages sends two messages of its own when the stream opens; a third is pushed
            // only after both have been read.
            for (var i = 0; i < 2 && await messages.ResponseStream.MoveNext(deadline.Token); i++)
            {
                received.Add(messages.ResponseStream.Current);
            }
            // The message is pushed through the shared ClientService, and the next read must
            // return it.
            clients.SendPackageDetectionStatusChangeMessage(new Messages.PackageDetectionStatusChangeMessage(2, Enums.PackageType.Application, Enums.PackageDetectionStatus.Installed));
            await messages.ResponseStream.MoveNext(deadline.Token);
            received.Add(messages.ResponseStream.Current);

            Assert.Equal([MessageType.CurrentDeploymentChange, MessageType.NextMaintenancePeriodChange, MessageType.PackageDetectionStatusChange],
                received.Select(m => m.Type));
            // The third message's JSON and type parse back through MessageFactory into an equal
            // record.
            Assert.Equal(new Messages.PackageDetectionStatusChangeMessage(2, Enums.PackageType.Application, Enums.PackageDetectionStatus.Installed),
                Messages.MessageFactory.Create(received[2].Json, (Messages.MessageType)received[2].Type));
        }
        finally
        {
            await grpcServer.StopAsync(default);
        }
    }

    [Fact]
    public async Task TheDesktopAppReadsTheAgentsState()
    {
        using var host = await TestHost.Start(new FakeServer(), new FakeCommandService());
        // The registration singleton is changed in place below, so the server must read it on each
        // call.
        var registration = host.Services.GetRequiredService<IRegistration>();
        var grpcServer = new GrpcServer(NullLogger<GrpcServer>.Instance, registration, host.Services.GetRequiredService<IServiceScopeFactory>(),
            ActivatorUtilities.CreateInstance<ClientService>(host.Services));
        await grpcServer.StartAsync(default);
        try
        {
            var states = new List<AgentState>();
            foreach (var (registrationStatus, configurationStatus) in new[]
            {
                (Enums.RegistrationStatus.Pending, Enums.ConfigurationStatus.Success),
                (Enums.RegistrationStatus.Rejected, Enums.ConfigurationStatus.Success),
                (Enums.RegistrationStatus.Accepted, Enums.ConfigurationStatus.InProgress),
                (Enums.RegistrationStatus.Accepted, Enums.ConfigurationStatus.Failed),
                (Enums.RegistrationStatus.Accepted, Enums.ConfigurationStatus.Success),
            })
            {
                (registration.RegistrationStatus, registration.ConfigurationStatus) = (registrationStatus, configurationStatus);
                // A new desktop AgentService asks on each pass. Pending gives Registration and
                // Rejected gives Rejected. Under Accepted, InProgress gives Configuration, Failed
                // gives Error and Success gives Ready.
                states.Add(await new desktop::Selratia.Agent.DesktopApp.Services.AgentService().GetState());
            }

            Assert.Equal([AgentState.Registration, AgentState.Rejected, AgentState.Configuration, AgentState.Error, AgentState.Ready], states);
        }
        finally
        {
            await grpcServer.StopAsync(default);
        }
    }
}
