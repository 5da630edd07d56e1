/*
 * Holds the Deployment builder and the RunJob helper, which other test classes import statically,
 * and a test of LoadDeploymentsJob against changing server lists. RunJob creates the job in a
 * fresh DI scope and calls Execute directly with a hand-built Quartz context, so no trigger has to
 * fire. The test counts DeploymentsChanged events and then reads the database to see what was
 * kept, updated and removed.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.InstallerService;
using Selratia.Agent.Application.Jobs;
using Selratia.Agent.Domain.Enums;
using static Selratia.Agent.Application.Common.Interfaces.DeploymentService.GetDeploymentsResult;

namespace Selratia.Agent.Tests.Infrastructure;

public class LoadDeploymentsJobTests
{
    /// <summary>
    /// By default this builds a mandatory Install deployment that started a day ago, with no
    /// deadline and no stop. App packages are named pkgN and scripts scriptN with commentary c.
    /// Both kinds detect on pkgN, so adding pkgN to FakeCommandService.Installed marks that package
    /// as installed.
    /// </summary>
    public static Deployment Deployment(int id, int packageId, DateTimeOffset? deadline = null,
        DeploymentAvailability availability = DeploymentAvailability.Mandatory, DeploymentAction? action = DeploymentAction.Install,
        bool script = false, DateTimeOffset? startAt = null, DateTimeOffset? stopAt = null) => new()
    {
        Id = id,
        StartAt = startAt ?? DateTimeOffset.UtcNow.AddDays(-1),
        DeadlineAt = deadline,
        StopAt = stopAt,
        Availability = availability,
        Action = action,
        Package = script
            ? new ScriptPackage { Id = packageId, Name = $"script{packageId}", Commentary = "c", DetectionMethod = FakeServer.Detection($"pkg{packageId}") }
            : new AppPackage { Id = packageId, Name = $"pkg{packageId}", AppName = $"App {packageId}", AppVersion = "1.0", AppVendor = "V",
                DetectionMethod = FakeServer.Detection($"pkg{packageId}") }
    };

    public static async Task RunJob(IHost host)
    {
        using var scope = host.Services.CreateScope();
        // The job's scoped dependencies come from this scope and are disposed with it.
        var job = ActivatorUtilities.CreateInstance<LoadDeploymentsJob>(scope.ServiceProvider);
        var scheduler = await host.Services.GetRequiredService<ISchedulerFactory>().GetScheduler();
        var trigger = (IOperableTrigger)TriggerBuilder.Create().StartNow().Build();
        var bundle = new TriggerFiredBundle(JobBuilder.Create<LoadDeploymentsJob>().Build(), trigger, null, false,
            DateTimeOffset.UtcNow, null, null, null);
        await job.Execute(new JobExecutionContextImpl(scheduler, bundle, job));
    }

    [Fact]
    public async Task Execute_StoresTheServersDeploymentsAndAnnouncesOnlyChanges()
    {
        var server = new FakeServer();
        var machine = new FakeCommandService();
        machine.Installed.Add("pkg2");
        using var host = await TestHost.Start(server, machine);
        var changes = 0;
        host.Services.GetRequiredService<DeploymentsScheduler>().DeploymentsChanged += (_, _) => changes++;
        var deadline = new DateTimeOffset(2026, 12, 20, 10, 0, 0, TimeSpan.FromHours(3));

        server.Deployments = new() { Deployments = [Deployment(1, 1, deadline), Deployment(2, 2), Deployment(3, 2)] };
        // The second run with the same list raises no event, so an unchanged list is not
        // announced.
        await RunJob(host);
        await RunJob(host);
        Assert.Equal(1, changes);

        // This list moves the deadline of deployment 1, drops 2 and 3 and adds script deployment 4
        // on package 3, which counts as one more change.
        server.Deployments = new() { Deployments = [Deployment(1, 1, deadline.AddDays(1)), Deployment(4, 3, script: true)] };
        await RunJob(host);
        Assert.Equal(2, changes);

        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IAgentDbContext>();
        var deployment = await db.Deployments.Include(d => d.Package).SingleAsync(d => d.Id == 1);
        // 10:00 at +03:00 one day later is read back as 07:00 in a plain DateTime, so the deadline
        // is kept in UTC without its offset.
        Assert.Equal(new DateTime(2026, 12, 21, 7, 0, 0), deployment.DeadlineAt);
        Assert.Equal("App 1 1.0 V", deployment.Package.DisplayName);
        Assert.Equal([1, 4], await db.Deployments.Select(d => d.Id).OrderBy(i => i).ToListAsync());
        // Package 2 is removed along with deployments 2 and 3, which both used it.
        Assert.Equal([(1, PackageType.Application), (3, PackageType.Script)],
            (await db.Packages.OrderBy(p => p.Id).ToListAsync()).Select(p => (p.Id, p.Type)));
        // The detection method of each new package was evaluated when it was stored.
        Assert.All(await db.Packages.ToListAsync(), p => Assert.Equal(PackageDetectionStatus.NotInstalled, p.DetectionStatus));
    }
}
