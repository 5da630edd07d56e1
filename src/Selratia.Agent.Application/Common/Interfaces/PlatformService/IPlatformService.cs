using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.Application.Common.Interfaces.PlatformService;

/// <summary>
/// The package manager's command templates for a platform.
/// </summary>
public interface IPlatformService
{
    Task<GetCommandsResult> GetCommands(PlatformType platformType, CancellationToken cancellationToken = default);
}

/// <summary>
/// Install and uninstall templates hold {{PackageName}} and {{PackageVersion}}.
/// </summary>
public record GetCommandsResult(string InstallCommand, string UninstallCommand, string CacheUpdateCommand);
