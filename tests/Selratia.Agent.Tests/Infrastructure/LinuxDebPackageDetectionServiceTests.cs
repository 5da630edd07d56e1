/*
 * Checks LinuxDebPackageDetectionService against the machine's real dpkg database, using bash as
 * the sample package, so the test needs dpkg-query and an installed bash.
 */
using CliWrap;
using CliWrap.Buffered;
using Microsoft.Extensions.Logging.Abstractions;
using Selratia.Agent.Domain.Entities.Packages;
using Selratia.Agent.Domain.Enums;
using Selratia.Agent.Infrastructure.Services.PackageDetectionService;

namespace Selratia.Agent.Tests.Infrastructure;

public class LinuxDebPackageDetectionServiceTests
{
    [Fact]
    public async Task Detect_FindsAnInstalledPackageOnlyAtItsVersion()
    {
        var service = new LinuxDebPackageDetectionService(NullLogger<LinuxDebPackageDetectionService>.Instance);
        // The exact installed version comes from dpkg-query, so only that version counts as
        // Installed and 0.0 does not.
        var version = (await Cli.Wrap("dpkg-query").WithArguments(["-W", "-f=${Version}", "bash"]).ExecuteBufferedAsync()).StandardOutput;

        Assert.Equal(PackageDetectionStatus.Installed, await service.Detect(new DetectionMethodRepository { Name = "bash", Version = version }));
        Assert.Equal(PackageDetectionStatus.NotInstalled, await service.Detect(new DetectionMethodRepository { Name = "bash", Version = "0.0" }));
        Assert.Equal(PackageDetectionStatus.NotInstalled, await service.Detect(new DetectionMethodRepository { Name = "no-such-package-here", Version = "1" }));
        // A file-system detection method given to the deb service yields Failed, not NotInstalled.
        Assert.Equal(PackageDetectionStatus.Failed, await service.Detect(new DetectionMethodFileSystem { Directory = "/" }));
    }
}
