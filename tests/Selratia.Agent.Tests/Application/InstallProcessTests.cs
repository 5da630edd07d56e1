/*
 * Runs the agent's install process in a test host against a fake server and machine. Every
 * registration status it reports through the Registered callback is recorded, along with any
 * exception it throws. Each test then checks the configuration statuses sent to the server and the
 * one settings row stored in the database.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.InstallProcess;
using Selratia.Agent.Application.Common.Interfaces.AgentService;
using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.Tests.Application;

public class InstallProcessTests
{
    private readonly FakeServer _server = new();
    private readonly FakeCommandService _machine = new();
    private readonly List<RegistrationStatus> _registered = new();

    /// <summary>
    /// The host is returned undisposed so Stored can read the settings afterwards, and
    /// Record.ExceptionAsync keeps a failing install from ending the test early.
    /// </summary>
    private async Task<(IHost Host, Exception? Error)> Install()
    {
        var host = await TestHost.Start(_server, _machine);
        var process = host.Services.GetRequiredService<InstallProcess>();
        process.Registered = status => { _registered.Add(status); return Task.CompletedTask; };
        var error = await Record.ExceptionAsync(() => process.Install(new RegisterParams("pc", "pc.local", "00:11")));
        return (host, error);
    }

    private static async Task<(RegistrationStatus, ConfigurationStatus, int)> Stored(IHost host)
    {
        using var scope = host.Services.CreateScope();
        // SingleAsync requires exactly one settings row and throws on none or several.
        var setting = await scope.ServiceProvider.GetRequiredService<IAgentDbContext>().AppSettings.SingleAsync();
        return (setting.RegistrationStatus, setting.ConfigurationStatus, setting.AgentId);
    }

    [Fact]
    public async Task AcceptedAtOnce_RegistersAndRunsEveryStep()
    {
        var (host, error) = await Install();

        Assert.Null(error);
        Assert.Equal([RegistrationStatus.Accepted], _registered);
        Assert.Equal([ConfigurationStatus.InProgress, ConfigurationStatus.Success], _server.ConfigurationStatuses);
        Assert.Equal((RegistrationStatus.Accepted, ConfigurationStatus.Success, 42), await Stored(host));
        // The first two machine calls are the GPG install script and making the profile script
        // executable; inventory is sent from inventory/inventory.sh under the configured cache
        // directory.
        Assert.Equal(["/bin/bash /opt/selratia/scripts/install_gpg.sh", "chmod a+x /etc/profile.d/selratiarc.sh"], _machine.Calls.Take(2));
        Assert.Contains("SendInventory out of /bin/bash " + Path.Combine(host.Services.GetRequiredService<Microsoft.Extensions.Configuration.IConfiguration>()["PackageInstallation:CacheDirectory"]!, "inventory", "inventory.sh"), _server.Calls);
        Assert.Equal(42, host.Services.GetRequiredService<IRegistration>().Id);
    }

    [Fact]
    public async Task Pending_PollsUntilApprovedThenConfigures()
    {
        _server.AcceptAtOnce = false;
        _server.PollsBeforeAccept = 2;

        var (host, error) = await Install();

        Assert.Null(error);
        // With two polls before acceptance, the first two Reregister answers refuse and the third
        // accepts, giving three calls, while Pending is reported only once.
        Assert.Equal(3, _server.Calls.Count(c => c == "Reregister"));
        Assert.Equal([RegistrationStatus.Pending, RegistrationStatus.Accepted], _registered);
        Assert.Equal((RegistrationStatus.Accepted, ConfigurationStatus.Success, 42), await Stored(host));
    }

    [Fact]
    public async Task FailingStep_RecordsFailedAndRethrows()
    {
        _server.InventoryFails = true;

        var (host, error) = await Install();

        // The failing inventory step comes back as the rethrown exception; registration stays
        // Accepted and only the configuration is stored as Failed.
        Assert.IsType<InvalidOperationException>(error);
        Assert.Equal([ConfigurationStatus.InProgress, ConfigurationStatus.Failed], _server.ConfigurationStatuses);
        Assert.Equal((RegistrationStatus.Accepted, ConfigurationStatus.Failed, 42), await Stored(host));
    }
}
