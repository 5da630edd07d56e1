/*
 * Checks that AgentHubWorker connects to a SignalR hub with the agent's id and turns each server
 * message into the matching MediatR request. A minimal hub on a random local port records each
 * connection's agent id. The worker is built by hand over a small provider whose ISender only
 * records requests and whose Quartz holds the durable inventory schedule job. The test sends three
 * one-way messages and invokes four methods, stops the worker, and compares the recorded requests
 * in order and the trigger that was scheduled.
 */
using System.Collections.Concurrent;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Quartz;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.Deployments.Commands.EvaluateDeployment;
using Selratia.Agent.Application.Deployments.Commands.ScheduleLoadDeployments;
using Selratia.Agent.Application.DistributionPoint.Commands;
using Selratia.Agent.Application.Jobs;
using Selratia.Agent.Application.MaintenanceWindows.Commands.ReloadMaintenanceWindows;
using Selratia.Agent.Application.Remediations;
using ConfigurationStatus = Selratia.Agent.Domain.Enums.ConfigurationStatus;
using Selratia.Agent.Infrastructure.Registration;
using Selratia.Agent.Service;
using Selratia.Agent.Service.Options;
using Selratia.SignalR.Common.Constants;
using Selratia.SignalR.Common.Models;

namespace Selratia.Agent.Tests.Service;

public class AgentHubWorkerTests
{
    public class TestHub : Hub
    {
        /// <summary>
        /// The dictionary is static so the test can find which connection carries agent id 77; it
        /// is keyed by connection id.
        /// </summary>
        public static readonly ConcurrentDictionary<string, string> Agents = new();

        public override Task OnConnectedAsync()
        {
            // The agent id arrives in the Names.AgentIdName header of the connecting request.
            Agents[Context.ConnectionId] = Context.GetHttpContext()!.Request.Headers[Names.AgentIdName]!;
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Records the requests instead of running them; the distribution point's answer is a plain success.
    /// </summary>
    private class RecordingSender : ISender
    {
        public ConcurrentQueue<object> Requests { get; } = new();

        public Task<TResponse> Send<TResponse>(IRequest<TResponse> request, CancellationToken cancellationToken = default)
        {
            Requests.Enqueue(request);
            // Every typed request is answered with a successful CommandResult. The cast holds only
            // where TResponse is CommandResult or a base of it; any other typed request would
            // throw InvalidCastException.
            return Task.FromResult((TResponse)(object)new CommandResult { Success = true });
        }

        public Task Send<TRequest>(TRequest request, CancellationToken cancellationToken = default) where TRequest : IRequest
        {
            Requests.Enqueue(request);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The untyped Send and both stream methods are not expected in this test, so they throw.
        /// </summary>
        public Task<object?> Send(object request, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public IAsyncEnumerable<T> CreateStream<T>(IStreamRequest<T> request, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public IAsyncEnumerable<object?> CreateStream(object request, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    }

    [Fact]
    public async Task TheServersMessagesStartTheirRequests()
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Services.AddSignalR();
        await using var app = builder.Build();
        app.MapHub<TestHub>("/agent");
        await app.StartAsync();

        var sender = new RecordingSender();
        await using var services = new ServiceCollection()
            .AddSingleton<ILoggerFactory>(NullLoggerFactory.Instance)
            .AddSingleton<ISender>(sender)
            .AddQuartz(q => q.AddJob<SingleScheduleJob>(j => j.WithIdentity(CollectInventoryJob.ScheduleJobKey).StoreDurably()))
            .BuildServiceProvider();
        var registration = new Registration { Id = 77, Secret = "s", ConfigurationStatus = ConfigurationStatus.Success };
        var worker = new AgentHubWorker(NullLogger<AgentHubWorker>.Instance,
            Options.Create(new AgentHubOptions { Address = app.Urls.First() + "/agent" }), registration,
            services.GetRequiredService<IServiceScopeFactory>(), services.GetRequiredService<ISchedulerFactory>());
        await worker.StartAsync(default);
        // Waits up to 100 × 50 ms, which is five seconds, for the worker to connect with id 77;
        // Single below fails the test if it never did.
        for (var i = 0; i < 100 && !TestHub.Agents.Values.Contains("77"); i++)
        {
            await Task.Delay(50);
        }
        var agent = app.Services.GetRequiredService<IHubContext<TestHub>>().Clients.Client(TestHub.Agents.Single(a => a.Value == "77").Key);

        await agent.SendAsync("ScheduleLoadDeployments");
        await agent.SendAsync("EvaluateDeployment", 4);
        await agent.SendAsync("RefreshRemediations", new { ComputerIds = new[] { 1 } });
        // RunInventory sends no ISender request; its effect is the trigger counted at the end.
        Assert.True(await agent.InvokeAsync<bool>("RunInventory", new { ComputerId = 1 }, default));
        Assert.True(await agent.InvokeAsync<bool>("UpdateMaintenanceWindowsRequest", new { ComputerId = 1 }, default));
        // Port must arrive as a ushort on the install request, and the worker adds its own hub
        // connection to it.
        await agent.InvokeAsync<CommandResult>("DistributionPointInstallRequest",
            new { DistributionPointId = 5, Port = 8090, Secret = "dp", ApiAddress = "http://api", ArchiveAddress = "http://dp.tar.gz" }, default);
        await agent.InvokeAsync<CommandResult>("DistributionPointUninstallRequest", new { ConnectionId = "c" }, default);
        await worker.StopAsync(default);

        var requests = sender.Requests.ToArray();
        // Seven messages give six requests, in the order they were sent, because RunInventory
        // schedules a trigger instead of sending a request.
        Assert.Equal([typeof(ScheduleLoadDeploymentsCommand), typeof(EvaluateDeploymentCommand), typeof(RefreshRemediations),
            typeof(ReloadMaintenanceWindowsCommand), typeof(InstallDistributionPointRequest), typeof(UninstallDistributionPointRequest)],
            requests.Select(r => r.GetType()));
        Assert.Equal(4, ((EvaluateDeploymentCommand)requests[1]).DeploymentId);
        var install = (InstallDistributionPointRequest)requests[4];
        Assert.Equal((5, (ushort)8090, "dp", "http://api", "http://dp.tar.gz"),
            (install.DistributionPointId, install.Port, install.Secret, install.ApiAddress, install.ArchiveAddress));
        Assert.NotNull(install.HubConnection);
        var scheduler = await services.GetRequiredService<ISchedulerFactory>().GetScheduler();
        // Exactly one trigger on the schedule job shows that RunInventory ran once.
        Assert.Single(await scheduler.GetTriggersOfJob(CollectInventoryJob.ScheduleJobKey));
    }
}
