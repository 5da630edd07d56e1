/*
 * Checks how IInstallerService.InstallPackage orders its work around a package's superseded
 * packages and dependencies. It also checks which status it gives when the package is already
 * present, missing after install or blocked by a failed dependency. The tests read the commands
 * the fake machine received and the returned result.
 */
using Microsoft.Extensions.DependencyInjection;
using Selratia.Agent.Application.Common.Interfaces.InstallerService;
using Selratia.Agent.Domain.Enums;
using Dependency = Selratia.Agent.Application.Common.Interfaces.PackageService.GetInstallationInfoResult.Dependency;

namespace Selratia.Agent.Tests.Application;

public class InstallerServiceTests
{
    private readonly FakeServer _server = new();
    private readonly FakeCommandService _machine = new();

    private async Task<InstallPackageResult> Install(int packageId)
    {
        // The host is disposed when the install returns, so each call gets a host of its own, and
        // Initialize is called before InstallPackage.
        using var host = await TestHost.Start(_server, _machine);
        var installer = host.Services.GetRequiredService<IInstallerService>();
        await installer.Initialize();
        return await installer.InstallPackage(packageId);
    }

    [Fact]
    public async Task InstallPackage_RemovesSupersededFirstThenInstallsDependenciesInOrder()
    {
        // Dependencies are listed as 12 then 11 but install by their second value, 11 (1) before
        // 12 (2); the superseded pkg20, present on the machine, is removed before either.
        _server.AddPackage(10, superseded: [new Dependency(20, 1)], dependencies: [new Dependency(12, 2), new Dependency(11, 1)]);
        _server.AddPackage(11);
        _server.AddPackage(12);
        _server.AddPackage(20);
        _machine.Installed.Add("pkg20");

        var result = await Install(10);

        Assert.Equal(PackageDeploymentStatus.Success, result.Status);
        // update calls are filtered out, so only the order of removes and installs is checked.
        Assert.Equal(["remove pkg20", "install pkg11=1.0", "install pkg12=1.0", "install pkg10=1.0"],
            _machine.Calls.Where(c => c != "update"));
        Assert.Equal([11, 12], result.Dependencies.Select(d => d.PackageId));
        Assert.Equal(PackageDeploymentStatus.Success, Assert.Single(result.Superseded).Status);
    }

    [Fact]
    public async Task InstallPackage_SkipsAnInstalledPackage()
    {
        _server.AddPackage(10);
        _machine.Installed.Add("pkg10");

        var result = await Install(10);

        Assert.Equal(PackageDeploymentStatus.AlreadyInstalled, result.Status);
        // Not even update runs, because the installed package is detected before anything else
        // touches the machine.
        Assert.Empty(_machine.Calls);
    }

    [Fact]
    public async Task InstallPackage_FailsWhenDetectionAfterInstallDoesNotFindIt()
    {
        _server.AddPackage(10);
        _machine.Ignored.Add("pkg10");

        var result = await Install(10);

        Assert.Equal(PackageDeploymentStatus.Fail, result.Status);
        Assert.Equal("Установка пакета не прошла проверку.", result.Error);
    }

    [Fact]
    public async Task InstallPackage_FailsWhenADependencyFails()
    {
        _server.AddPackage(10, dependencies: [new Dependency(11, 1)]);
        _server.AddPackage(11);
        _machine.ExitCodes["install pkg11=1.0"] = 100;

        var result = await Install(10);

        Assert.Equal(PackageDeploymentStatus.Fail, result.Status);
        // Exit code 100 on the dependency stops the work before the package itself is installed.
        Assert.DoesNotContain("install pkg10=1.0", _machine.Calls);
    }
}
