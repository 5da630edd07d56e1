/*
 * Checks which deployments the two availability queries return once the load job has stored the
 * fake server's list in the agent's database. Seven deployments each differ in one way (deadline,
 * start, stop, availability or script kind). The job runs once, and both queries are then sent
 * through the host's ISender.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Selratia.Agent.Application.Deployments.Queries.GetAvailableAppDeployments;
using Selratia.Agent.Application.Deployments.Queries.GetAvailableScriptDeployments;
using Selratia.Agent.Domain.Enums;
using static Selratia.Agent.Tests.Infrastructure.LoadDeploymentsJobTests;

namespace Selratia.Agent.Tests.Infrastructure;

public class AvailableDeploymentsQueriesTests
{
    [Fact]
    public async Task ListStartedDeploymentsThatAreAvailableOrMandatoryBeforeTheirDeadline()
    {
        var now = DateTimeOffset.UtcNow;
        var server = new FakeServer();
        var machine = new FakeCommandService();
        machine.Installed.Add("pkg2");
        // Deployment 1 is mandatory with a future deadline and 3 is mandatory with a passed one; 4
        // starts in an hour and 5 stopped an hour ago; 6 and 7 repeat the available and
        // expired-mandatory cases as scripts.
        server.Deployments = new()
        {
            Deployments =
            [
                Deployment(1, 1, now.AddHours(1)),
                Deployment(2, 2, availability: DeploymentAvailability.Available, action: null),
                Deployment(3, 3, now.AddHours(-1)),
                Deployment(4, 4, availability: DeploymentAvailability.Available, startAt: now.AddHours(1)),
                Deployment(5, 5, availability: DeploymentAvailability.Available, stopAt: now.AddHours(-1)),
                Deployment(6, 6, availability: DeploymentAvailability.Available, script: true),
                Deployment(7, 7, now.AddHours(-1), script: true),
            ]
        };
        using var host = await TestHost.Start(server, machine);
        await RunJob(host);
        var sender = host.Services.GetRequiredService<ISender>();

        var apps = await sender.Send(new GetAvailableAppDeploymentsQuery());
        var scripts = await sender.Send(new GetAvailableScriptDeploymentsQuery());

        // Deployments 3, 4 and 5 drop out, and 2 is kept although it has no action; pkg2 being
        // installed on the fake machine makes it report Installed.
        Assert.Equal([1, 2], apps.Deployments.Select(d => d.Package.Id).Order());
        var available = apps.Deployments.Single(d => d.Package.Id == 2);
        Assert.Equal((DeploymentAvailability.Available, null, "App 2", PackageDetectionStatus.Installed),
            (available.Availability, available.Action, available.Package.AppName, available.Package.DetectionStatus));
        var script = Assert.Single(scripts.Deployments);
        Assert.Equal((6, "script6", "c"), (script.Package.Id, script.Package.Name, script.Package.Commentary));
    }
}
