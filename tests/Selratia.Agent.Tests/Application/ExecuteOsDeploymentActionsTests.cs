/*
 * Sends ExecuteOsDeploymentActionsCommand for deployment 3 through MediatR in a test host. The
 * fake server returns the given actions with one credentials host, id 5. The tests then check the
 * commands the fake machine ran, the statuses reported to the server and the credentials hosts
 * deleted.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Selratia.Agent.Application.Common.Interfaces.OsDeploymentService;
using Selratia.Agent.Application.OsDeployments.Commands.ExecuteOsDeploymentActions;
using static Selratia.Agent.Application.Common.Interfaces.OsDeploymentService.GetActionsResult;

namespace Selratia.Agent.Tests.Application;

public class ExecuteOsDeploymentActionsTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with empty fakes.
    /// </summary>
    private readonly FakeCommandService _commands = new();
    private readonly FakeServer _server = new();

    private async Task<bool> Run(params GetActionsResult.Action[] actions)
    {
        _server.Actions = new GetActionsResult
        {
            Actions = actions,
            CredentialsHosts = [new CredentialsHost(5, "http://vault/auth", "key", "http://vault/cred")]
        };
        using var host = await TestHost.Start(_server, _commands);
        return await host.Services.GetRequiredService<ISender>().Send(new ExecuteOsDeploymentActionsCommand(3));
    }

    [Fact]
    public async Task RunsActionsInOrderAndStopsAtTheFirstFailureThatMayNotContinue()
    {
        _commands.ExitCodes["fail-ok"] = 1;
        _commands.ExitCodes["fail"] = 2;

        // The actions arrive unordered and run by their second argument, 1 to 4. fail-ok's exit
        // code 1 is passed over because its first argument is true. fail's exit code 2 stops the
        // run, so after never runs.
        var success = await Run(
            new Command(false, 4, "after", "after", null, null),
            new Command(false, 3, "fail", "fail", null, 5),
            new Command(false, 1, "first", "first", null, null),
            new Command(true, 2, "fail-ok", "fail-ok", null, null));

        Assert.False(success);
        Assert.Equal(["first", "fail-ok", "fail"], _commands.Calls);
        Assert.Equal([OsDeploymentStatus.InProgress, OsDeploymentStatus.InProgress, OsDeploymentStatus.Failed],
            _server.OsDeploymentResults.Select(r => r.Status));
        // The last, failed result carries the command's outcome as JSON, here with exit code 2.
        Assert.Contains("\"ExitCode\":2", _server.OsDeploymentResults[^1].StatusDesc);
        Assert.Equal([5], _server.DeletedCredentialsHosts);
    }

    [Fact]
    public async Task CompletesWhenEveryActionSucceeds()
    {
        _server.InstallationInfo[8] = new(Selratia.Agent.Domain.Enums.PackageType.Application, "nano", null, """{"packageNameInRepo":"nano"}""", 1, false);

        Assert.True(await Run(new Command(false, 1, "a", "a", "x", 5), new Package(false, 2, 8)));

        // The command runs with its argument as "a x", and the package action runs update before
        // its install.
        Assert.Equal(["a x", "update", "install nano="], _commands.Calls);
        Assert.Equal([OsDeploymentStatus.InProgress, OsDeploymentStatus.InProgress, OsDeploymentStatus.Completed],
            _server.OsDeploymentResults.Select(r => r.Status));
        Assert.Equal("null", _server.OsDeploymentResults[^1].StatusDesc);
    }

    [Fact]
    public async Task DeletesTheCredentialsHostsEvenWhenTheVaultFails()
    {
        _server.VaultFails = true;
        // No command ran, so the vault is reached before the first action, and credentials host 5
        // is still deleted after the HttpRequestException.
        await Assert.ThrowsAsync<HttpRequestException>(() => Run(new Command(false, 1, "a", "a", null, null)));
        Assert.Empty(_commands.Calls);
        Assert.Equal([5], _server.DeletedCredentialsHosts);
    }
}
