/*
 * Records per-package outcomes of install and uninstall operations; an install result also nests
 * dependency install results and uninstall results for superseded packages.
 */
namespace Selratia.Agent.Application.Common.Interfaces.InstallerService;
public record InstallPackageResult(int PackageId) : InstallerPackageResult(PackageId)
{
    public ICollection<InstallPackageResult> Dependencies { get; set; } = default!;
    public ICollection<UninstallPackageResult> Superseded { get; set; } = default!;
}

public record UninstallPackageResult(int PackageId) : InstallerPackageResult(PackageId);
