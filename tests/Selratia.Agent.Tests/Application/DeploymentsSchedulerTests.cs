using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.InstallerService;
using Selratia.Agent.Domain.Enums;
using static Selratia.Agent.Tests.Infrastructure.LoadDeploymentsJobTests;

namespace Selratia.Agent.Tests.Application;

public class DeploymentsSchedulerTests
{
    [Fact]
    public async Task RunsAnOverdueMandatoryDeploymentAndOnDemandOnesOneAtATime()
    {
        var server = new FakeServer();
        var machine = new FakeCommandService();
        server.AddPackage(1);
        server.AddPackage(2);
        server.AddPackage(3);
        server.Deployments = new()
        {
            Deployments =
            [
                Deployment(1, 1, DateTimeOffset.UtcNow.AddMinutes(-5)),
                Deployment(2, 2, availability: DeploymentAvailability.Available),
                Deployment(3, 3, availability: DeploymentAvailability.Available),
            ]
        };
        using var host = await TestHost.Start(server, machine);
        await RunJob(host);
        var scheduler = host.Services.GetRequiredService<DeploymentsScheduler>();
        using var stop = new CancellationTokenSource();
        await scheduler.Init(stop.Token);
        var process = Task.Run(() => scheduler.Process(stop.Token));

        // The overdue deployment runs at once, and its result is sent and stored.
        await WaitFor(() => server.DeploymentResults.Count == 1);
        Assert.True(server.DeploymentResults[0].Result.IsSuccess, server.DeploymentResults[0].Result.Error);
        Assert.Equal((1, false, PackageDeploymentStatus.Success), (server.DeploymentResults[0].DeploymentId,
            server.DeploymentResults[0].Uninstall, server.DeploymentResults[0].Result.Status));
        await WaitFor(async () =>
        {
            using var scope = host.Services.CreateScope();
            var stored = await scope.ServiceProvider.GetRequiredService<IAgentDbContext>().Deployments.SingleAsync(d => d.Id == 1);
            return stored.Completed && stored.LastStatus == PackageDeploymentStatus.Success;
        });

        // A second request while one runs is refused.
        machine.Duration = TimeSpan.FromMilliseconds(500);
        var first = scheduler.RunAvailableDeployment(2, DeploymentAction.Install);
        await WaitFor(() => machine.Calls.Contains("install pkg2=1.0"));
        var second = await scheduler.RunAvailableDeployment(3, DeploymentAction.Install);

        Assert.True((await first).IsSuccess);
        Assert.False(second.IsSuccess);
        Assert.Contains("уже идет", second.Errors.Single());
        Assert.Equal([1, 2], server.DeploymentResults.Select(r => r.DeploymentId));

        stop.Cancel();
        await process;
    }

    private static Task WaitFor(Func<bool> condition) => WaitFor(() => Task.FromResult(condition()));

    private static async Task WaitFor(Func<Task<bool>> condition)
    {
        for (var i = 0; i < 100 && !await condition(); i++)
        {
            await Task.Delay(50);
        }
        Assert.True(await condition());
    }
}
