using Ardalis.Result;
using Selratia.Agent.Domain.Entities.Packages;

namespace Selratia.Agent.Application.Common.Interfaces.PackageService;

/// <summary>
/// What the server says about installing and removing one package.
/// </summary>
public interface IPackageService
{
    Task<Result<GetInstallationInfoResult>> GetInstallationInfo(int packageId, CancellationToken cancellationToken = default);

    Task<Result<GetUninstallationInfoResult<TUninstallCommand>>> GetUninstallationInfo<TUninstallCommand>(int packageId, CancellationToken cancellationToken = default)
        where TUninstallCommand : UninstallCommand;
}
