namespace Selratia.Agent.Application.Common.Interfaces.InstallerService;

/// <summary>
/// Installs and removes packages on this platform; Initialize must run before the first package.
/// </summary>
public interface IInstallerService
{
    Task Initialize();

    Task<InstallPackageResult> InstallPackage(int packageId, CancellationToken cancellationToken = default);

    Task<UninstallPackageResult> UninstallPackage(int packageId, CancellationToken cancellationToken = default);
}
