/*
 * Installs and removes Linux packages by running command templates that depend on the platform
 * type. Initialize must run first, because it loads the install, uninstall and cache-update
 * templates into the fields that Install and Uninstall read. Install can first write a source list
 * from the agent service to disk, then refreshes the package manager cache, fills the package name
 * and version into the install template and runs it under a deadline. Uninstall fills and runs its
 * template the same way but skips the source list and cache steps, and both return cancellation,
 * timeout and other exceptions as error results.
 */
using Ardalis.GuardClauses;
using Ardalis.Result;
using Selratia.Agent.Application.Common;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.Common.Interfaces.AgentService;
using Selratia.Agent.Application.Common.Interfaces.PackageService;
using Selratia.Agent.Application.Common.Interfaces.PlatformService;
using Selratia.Agent.Domain.Entities.Packages;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Globalization;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Selratia.Agent.Application.InstallerService;

public class LinuxInstallerService: InstallerService<LinuxInstallCommand, LinuxUninstallCommand>
{
    protected readonly PlatformOptions _platformOptions;
    protected readonly IPlatformService _platformService;
    /// <summary>
    /// These templates stay null until Initialize has run, and Install and Uninstall call Replace
    /// on them directly.
    /// </summary>
    protected string _installCommand;
    protected string _uninstallCommand;
    protected string _cacheUpdateCommand;
    public LinuxInstallerService(
        ILogger<LinuxInstallerService> logger,
        IPackageService packageService,
        IPackageDetectionService packageDetectionService,
        ICommandService commandService,
        IOptions<PackageInstallationOptions> options,
        IAgentService agentService,
        IDownloader downloader,
        IFileSystem fileSystem,
        IServiceScopeFactory serviceScopeFactory,
        IPublisher publisher,
        IOptions<PlatformOptions> platformOptions,
        IPlatformService platformService
    )
        : base(logger, packageService, packageDetectionService, commandService, options, agentService, downloader, fileSystem, serviceScopeFactory, publisher)
    {
        _platformOptions = platformOptions.Value;
        _platformService = Guard.Against.Null(platformService);
    }

    public override async Task Initialize()
    {
        // The platform type from options selects which command set comes back.
        var platform = await _platformService.GetCommands(_platformOptions.Type);
        _installCommand = platform.InstallCommand;
        _uninstallCommand = platform.UninstallCommand;
        _cacheUpdateCommand = platform.CacheUpdateCommand;
    }

    public override async Task<Result<CommandResult>> Install(
        int packageId,
        string installCommand,
        short timeout,
        bool isContentPresent,
        CancellationToken cancellationToken = default)
    {
        var linuxInstallCommand = LinuxInstallCommand.Create(installCommand);
        // The source list is written before the cache refresh below, so the refresh runs with the
        // file already in place.
        if (isContentPresent)
        {
            var rSourceList = await _agentService.GetSourceList(cancellationToken);
            if (!rSourceList.IsSuccess)
            {
                // Only the first error of the failed call is passed on, and FirstOrDefault gives
                // null if the list is empty.
                return Result.Error(rSourceList.Errors.FirstOrDefault());
            }
            var sourceList = rSourceList.Value;
            File.WriteAllText(sourceList.Path, sourceList.Body);
        }

        var (utilityCache, argumentsCache) = ParseCommand(_cacheUpdateCommand);
        // The refresh has only the caller's token and no deadline of its own, and any non-zero
        // exit code ends the install before the package command runs.
        var rRefreshDb = await _commandService.ExecuteAsync(utilityCache, argumentsCache, cancellationToken: cancellationToken);
        if (rRefreshDb.ExitCode != 0)
        {
            return Result.Error("Не удалось обновить кэш пакетного менеджера.");
        }

        // Placeholders match case-insensitively, so with name "curl" and version "7.81" the
        // template "install {{PackageName}}={{packageversion}}" becomes "install curl=7.81".
        var command = _installCommand
            .Replace("{{PackageName}}", linuxInstallCommand.RepoPackageName, true, CultureInfo.InvariantCulture)
            .Replace("{{PackageVersion}}", linuxInstallCommand.RepoPackageVersion, true, CultureInfo.InvariantCulture)
            ;
        var (utilityInstall, argumentsInstall) = ParseCommand(command);

        // The timeout is in minutes, so 30 cancels after 30 minutes and 0 expires at once, and the
        // linked token fires on either that deadline or caller cancellation.
        using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(timeout));
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, cts.Token);
        try
        {
            var result = await _commandService.ExecuteAsync(
                utilityInstall,
                argumentsInstall,
                cancellationToken: linkedCts.Token);
            // A non-zero exit code of the install command is still wrapped as success, so callers
            // have to check the CommandResult themselves.
            return Result.Success(result);
        }
        catch (OperationCanceledException)
        {
            // Caller cancellation and the deadline share the linked token, so both end up here,
            // and TaskCanceledException derives from OperationCanceledException and is caught here
            // too.
            return Result.Error($"Процесс установки пакета отменен или превышено максимальное время ожидания.");
        }
        catch (Exception ex)
        {
            // The error text includes the full exception ToString, stack trace included.
            return Result.Error($"В процессе установки пакета произошла ошибка.\n" +
                $"Детали: {ex}");
        }
    }
    /// <summary>
    /// Unlike Install, this takes an already built command and skips the source-list and
    /// cache-refresh steps.
    /// </summary>
    public override async Task<Result<CommandResult>> Uninstall(
        int packageId,
        LinuxUninstallCommand uninstallCommand,
        short timeout,
        CancellationToken cancellationToken = default)
    {
        // Placeholders are replaced with the same case-insensitive rules as in Install.
        var command = _uninstallCommand
                    .Replace("{{PackageName}}", uninstallCommand.RepoPackageName, true, CultureInfo.InvariantCulture)
                    .Replace("{{PackageVersion}}", uninstallCommand.RepoPackageVersion, true, CultureInfo.InvariantCulture)
                    ;
        var (utilityUninstall, argumentsUninstall) = ParseCommand(command);

        // This uses the same minutes-based deadline linked with the caller's token as Install.
        using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(timeout));
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, cts.Token);
        try
        {
            var result = await _commandService.ExecuteAsync(
                utilityUninstall,
                argumentsUninstall,
                cancellationToken: linkedCts.Token);
            return Result.Success(result);
        }
        catch (OperationCanceledException)
        {
            return Result.Error($"Процесс удаления пакета отменен или превышено максимальное время ожидания.");
        }
        catch (Exception ex)
        {
            return Result.Error($"В процессе удаления пакета произошла ошибка.\n" +
                $"Детали: {ex}");
        }
    }
}
