/*
 * Windows install and uninstall of packages, built on the generic InstallerService base. Both
 * operations go through a shared Action. Action locates the package's cache folder and resolves
 * the executable against it. It routes .msi files through msiexec and runs the command under a
 * time limit in minutes, then pauses for the configured delay. Failures come back as Result errors
 * instead of exceptions.
 */
using Ardalis.GuardClauses;
using Ardalis.Result;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.Common.Interfaces.AgentService;
using Selratia.Agent.Application.Common.Interfaces.PackageService;
using Selratia.Agent.Domain.Contracts.ClientCommunication;
using Selratia.Agent.Domain.Entities.Packages;
using Selratia.Agent.Domain.Enums;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.IO.Abstractions;
using System.IO.Compression;

namespace Selratia.Agent.Application.InstallerService;

public class WindowsInstallerService(ILogger<WindowsInstallerService> logger,
                                     IPackageService packageService,
                                     IPackageDetectionService packageDetectionService,
                                     ICommandService commandService,
                                     IOptions<PackageInstallationOptions> options,
                                     IAgentService agentService,
                                     IDownloader downloader,
                                     IFileSystem fileSystem,
                                     IServiceScopeFactory serviceScopeFactory,
                                     IPublisher publisher)
    : InstallerService<WindowsInstallCommand, WindowsUninstallCommand>(logger, packageService, packageDetectionService,
        commandService, options, agentService, downloader, fileSystem, serviceScopeFactory, publisher)
{
    /// <summary>
    /// Splits the raw command string into installer path and arguments, then runs the shared action
    /// in install mode.
    /// </summary>
    public override Task<Result<Common.CommandResult>> Install(int packageId, string installCommand, short timeout, bool isContentPresent, CancellationToken cancellationToken = default)
    {
        var windowsInstallCommand = WindowsInstallCommand.Create(installCommand);

        return Action(false, packageId, windowsInstallCommand.InstallerPath, windowsInstallCommand.Arguments, timeout, cancellationToken);
    }


    /// <summary>
    /// The uninstall command arrives already split into path and arguments.
    /// </summary>
    public override Task<Result<Common.CommandResult>> Uninstall(int packageId, WindowsUninstallCommand uninstallCommand, short timeout, CancellationToken cancellationToken = default)
    {
        return Action(true, packageId, uninstallCommand.UninstallerPath, uninstallCommand.Arguments, timeout, cancellationToken);
    }


    private async Task<Result<Common.CommandResult>> Action(bool uninstall, int packageId, string path, string arguments, short timeout, CancellationToken cancellationToken = default)
    {
        string action = uninstall ? "удаления" : "установки";

        // The folder string from this call becomes both the base for relative paths and the
        // working directory.
        var result = await GetCachePath(packageId, "/software/win_repo/{0}.zip", cancellationToken);

        if (!result.IsSuccess)
        {
            // Converts the failed lookup into this method's result type, keeping its status and
            // errors.
            return result.Map<string, Common.CommandResult>(null!);
        }

        // A timeout of 30, for example, cancels after 30 minutes. The linked token fires on either
        // the caller's cancellation or this limit.
        using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(timeout));
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, cts.Token);

        try
        {
            // An install path is always combined with the cache folder. An uninstaller path is
            // combined only when it is not fully qualified.
            if (!uninstall || !Path.IsPathFullyQualified(path))
            {
                path = Path.Combine(result, path);
            }
            
            // For uninstalling "setup.msi" from folder F, the command becomes msiexec.exe with
            // arguments "/x \"F\setup.msi\" " followed by the original arguments.
            if (path.EndsWith(".msi"))
            {
                var actionArg = uninstall ? "/x" : "/i";
                arguments = $"{actionArg} \"{path}\" {arguments}";
                path = "msiexec.exe";
            }
            var commandResult = await _commandService.ExecuteAsync(path, arguments, workingDirPath: result, cancellationToken: linkedCts.Token);

            // The pause uses only the caller's token, not the time limit. It runs whatever the
            // exit code was, and a non-zero exit still yields Result.Success carrying that code.
            await Task.Delay(_options.DelayWindowsPostInstall, cancellationToken);

            return Result.Success(commandResult);
        }
        catch (OperationCanceledException)
        {
            // Caller cancellation and timeout end up here with the same message.
            return Result.Error($"Процесс {action} пакета отменен или превышено максимальное время ожидания.");
        }
        catch (Exception ex)
        {
            // Any other exception returns an error that contains the full exception text.
            return Result.Error($"В процессе {action} пакета произошла ошибка.\n" +
                $"Детали: {ex}");
        }
    }
}
