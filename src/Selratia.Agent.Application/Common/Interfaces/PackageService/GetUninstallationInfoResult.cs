using Selratia.Agent.Domain.Entities.Packages;

namespace Selratia.Agent.Application.Common.Interfaces.PackageService;

/// <summary>
/// Represents common info that's required for package uninstallation
/// </summary>
public record GetUninstallationInfoResult<TUninstallCommand>(
    string                 Name,
    DetectionMethod        DetectionMethod,
    TUninstallCommand      UninstallCommand,
    short                  UninstallationTimeout
)
    where TUninstallCommand : UninstallCommand;
