/*
 * Drives the deployments scheduler against a fake server and machine. The load job stores three
 * deployments, and Init with a background Process runs the overdue one by itself, while
 * RunAvailableDeployment starts on-demand ones. CurrentDeployment tells the test when a deployment
 * starts and ends.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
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
        // Deployment 1 was due five minutes ago, so it is overdue when the loop starts; 2 and 3
        // are only Available and run when asked for.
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
        // The scheduler shows the running deployment, and clears it once the loop waits again.
        var overdueDone = scheduler.CurrentDeployment.SkipWhile(d => d is null).FirstAsync(d => d is null).ToTask();
        // overdueDone subscribes before Init and Process start, so the first deployment cannot be
        // missed: SkipWhile drops the nulls before it, and FirstAsync then waits for the null that
        // ends it.
        using var stop = new CancellationTokenSource();
        await scheduler.Init(stop.Token);
        var process = Task.Run(() => scheduler.Process(stop.Token));

        // The overdue deployment runs at once, and its result is sent and stored.
        await overdueDone.WaitAsync(Deadline);
        // Exactly one result: deployment 1 ran as an install, not an uninstall, and the loop did
        // not run 2 or 3 by itself.
        var result = Assert.Single(server.DeploymentResults);
        Assert.True(result.Result.IsSuccess, result.Result.Error);
        Assert.Equal((1, false, PackageDeploymentStatus.Success), (result.DeploymentId, result.Uninstall, result.Result.Status));
        using (var scope = host.Services.CreateScope())
        {
            var stored = await scope.ServiceProvider.GetRequiredService<IAgentDbContext>().Deployments.SingleAsync(d => d.Id == 1);
            Assert.True(stored.Completed);
            Assert.Equal(PackageDeploymentStatus.Success, stored.LastStatus);
        }

        // A second request while one runs is refused.
        var gate = new TaskCompletionSource();
        machine.Gate = gate.Task;
        // Subscribed before deployment 2 is requested so its start is seen; 3 is then refused
        // while 2 is still current, and the gate opens only after that answer.
        var running = scheduler.CurrentDeployment.FirstAsync(d => d is not null).ToTask();
        var first = scheduler.RunAvailableDeployment(2, DeploymentAction.Install);
        await running.WaitAsync(Deadline);
        var second = await scheduler.RunAvailableDeployment(3, DeploymentAction.Install).WaitAsync(Deadline);
        gate.SetResult();

        Assert.True((await first.WaitAsync(Deadline)).IsSuccess);
        Assert.False(second.IsSuccess);
        Assert.Contains("уже идет", second.Errors.Single());
        Assert.Equal([1, 2], server.DeploymentResults.Select(r => r.DeploymentId));

        // Awaiting process fails the test if Process throws on cancellation, so the loop must end
        // quietly.
        stop.Cancel();
        await process;
    }

    /// <summary>
    /// Past this limit WaitAsync throws a TimeoutException, so a hang fails the test instead of
    /// blocking it.
    /// </summary>
    private static readonly TimeSpan Deadline = TimeSpan.FromSeconds(30);
}
