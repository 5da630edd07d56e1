/*
 * Runs the agent-deployment worker and the OS deployment service in the test host against the fake
 * server and machine. The tests check the statuses reported to the server, whether the host is
 * told to stop, and the OS deployment's exit code. xUnit creates a new instance for each test, so
 * every test gets fresh fakes.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Selratia.Agent.Application.Common.Interfaces.AgentService;
using Selratia.Agent.Service;
using Selratia.Agent.Service.RunOptions;
using static Selratia.Agent.Application.Common.Interfaces.OsDeploymentService.GetActionsResult;

namespace Selratia.Agent.Tests.Service;

public class WorkerTests
{
    private readonly FakeServer _server = new();
    private readonly FakeCommandService _machine = new();

    /// <summary>
    /// Waits for the worker's ExecuteTask to end, then reports whether it asked the application to
    /// stop.
    /// </summary>
    private async Task<bool> RunAgentDeployment()
    {
        using var host = await TestHost.Start(_server, _machine);
        var worker = ActivatorUtilities.CreateInstance<AgentDeploymentWorker>(host.Services, new DeployAgentOptions { DeploymentId = 9, ComputerId = 3 });
        await worker.StartAsync(default);
        await worker.ExecuteTask!;
        return host.Services.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping.IsCancellationRequested;
    }

    [Fact]
    public async Task AgentDeployment_ReportsRegistrationThenCompletion()
    {
        Assert.False(await RunAgentDeployment());
        Assert.Equal([AgentDeploymentStatus.Deployed, AgentDeploymentStatus.Accepted], _server.AgentDeploymentStatuses);
    }

    [Fact]
    public async Task AgentDeployment_ReportsTheErrorAndStopsTheService()
    {
        _server.InventoryFails = true;
        Assert.True(await RunAgentDeployment());
        Assert.Equal([AgentDeploymentStatus.Deployed, AgentDeploymentStatus.Error], _server.AgentDeploymentStatuses);
    }

    /// <summary>
    /// Exit code 0 gives Success and exit code 5 from the single step gives ActionFailed; a failed
    /// registration gives Error even when the step exits with 0.
    /// </summary>
    [Theory]
    [InlineData(0, false, OsDeploymentService.Success)]
    [InlineData(5, false, OsDeploymentService.ActionFailed)]
    [InlineData(0, true, OsDeploymentService.Error)]
    public async Task OsDeployment_ExitCodes(int exitCode, bool registrationFails, int expected)
    {
        _machine.ExitCodes["step"] = exitCode;
        _server.RegistrationFails = registrationFails;
        // There is one action named step, and the fake machine answers it with the exit code set
        // above.
        _server.Actions = new() { Actions = [new Command(false, 1, "step", "step", null, null)] };
        using var host = await TestHost.Start(_server, _machine);

        var result = await ActivatorUtilities.CreateInstance<OsDeploymentService>(host.Services).ExecuteAsync(7, 3, default);

        Assert.Equal(expected, result);
    }
}
