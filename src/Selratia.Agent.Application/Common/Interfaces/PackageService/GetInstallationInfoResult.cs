/*
 * Immutable record carrying what a package install needs, plus related packages listed as
 * dependencies and superseded entries.
 */
using Selratia.Agent.Domain.Entities.Packages;
using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.Application.Common.Interfaces.PackageService;

/// <summary>
/// Represents common info that's required for package installation
/// </summary>
public record GetInstallationInfoResult(
    PackageType Type,
    string Name,
    DetectionMethod DetectionMethod,
    string InstallCommand,
    short InstallationTimeout,
    bool IsContentPresent
)
{
     /// <summary>
     /// Defaults to an empty array, so consumers can enumerate it without a null check when the
     /// initializer omits it.
     /// </summary>
     public IEnumerable<Dependency> Dependencies { get; init; } = Array.Empty<Dependency>();

     /// <summary>
     /// Also defaults to empty when not set.
     /// </summary>
     public IEnumerable<Dependency> Superseded { get; init; } = Array.Empty<Dependency>();
     
     public record Dependency(int PackageId, decimal Order);
}
