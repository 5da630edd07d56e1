/*
 * Installs and uninstalls packages in an agent, with the platform-specific commands left to
 * subclasses. InstallPackage reads the package's installation info and first uninstalls the
 * packages it replaces. It then installs its dependencies recursively and checks detection before
 * and after running the command. UninstallPackage follows the same pattern in reverse. Every
 * detection result is saved through a fresh database scope, and a change event is published when
 * the status changes. GetCachePath downloads and unpacks package archives into a per-package cache
 * folder, and ClearCache trims that cache to a size limit; both coordinate through the
 * _currentPackageId and _packageDelete instance fields.
 */
using System.IO;
using System.IO.Abstractions;
using System.IO.Compression;
using Ardalis.GuardClauses;
using Ardalis.Result;
using Selratia.Agent.Application.Common;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.Common.Interfaces.AgentService;
using Selratia.Agent.Application.Common.Interfaces.InstallerService;
using Selratia.Agent.Application.Common.Interfaces.PackageService;
using Selratia.Agent.Application.Events;
using Selratia.Agent.Domain.Entities.Packages;
using Selratia.Agent.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Testably.Abstractions;

namespace Selratia.Agent.Application.InstallerService;

/// <summary>
/// Base for platform installers: subclasses implement Install and Uninstall, while this class
/// handles ordering, detection, caching and result reporting; the uninstall command type flows into
/// GetUninstallationInfo and Uninstall.
/// </summary>
public abstract class InstallerService<TInstallCommand, TUninstallCommand>
    : IInstallerService
    where TInstallCommand : InstallCommand
    where TUninstallCommand : UninstallCommand
{
    protected readonly ILogger<InstallerService<TInstallCommand, TUninstallCommand>> _logger;
    protected readonly IPackageService _packageService;
    protected readonly IPackageDetectionService _packageDetectionService;
    protected readonly ICommandService _commandService;
    protected readonly PackageInstallationOptions _options;
    protected readonly IAgentService _agentService;
    protected readonly IDownloader _downloader;
    protected readonly IFileSystem _fileSystem;
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IPublisher _publisher;

    /// <summary>
    /// Package whose command is running now; the DownloadStarted handler keeps this package's cache
    /// folder out of eviction.
    /// </summary>
    private int _currentPackageId;
    /// <summary>
    /// Set to true by GetCachePath, meaning the running command used the cache, so the cache is
    /// trimmed after the command succeeds.
    /// </summary>
    private bool _packageDelete;

    public abstract Task<Result<CommandResult>> Install(int packageId, string installCommand, short timeout,
        bool isContentPresent, CancellationToken cancellationToken = default);

    public abstract Task<Result<CommandResult>> Uninstall(int packageId, TUninstallCommand uninstallCommand,
        short timeout, CancellationToken cancellationToken = default);

    protected InstallerService(ILogger<InstallerService<TInstallCommand, TUninstallCommand>> logger,
        IPackageService packageService, IPackageDetectionService packageDetectionService,
        ICommandService commandService, IOptions<PackageInstallationOptions> options,
        IAgentService agentService, IDownloader downloader, IFileSystem fileSystem,
        IServiceScopeFactory serviceScopeFactory, IPublisher publisher)
    {
        _logger = Guard.Against.Null(logger);
        _packageService = Guard.Against.Null(packageService);
        _packageDetectionService = Guard.Against.Null(packageDetectionService);
        _commandService = Guard.Against.Null(commandService);
        _options = Guard.Against.Null(options.Value);
        _agentService = Guard.Against.Null(agentService);
        _downloader = Guard.Against.Null(downloader);
        _fileSystem = Guard.Against.Null(fileSystem);
        _serviceScopeFactory = Guard.Against.Null(serviceScopeFactory);
        _publisher = Guard.Against.Null(publisher);

        // Each download start triggers a cache trim, so room is made for the incoming bytes before
        // they arrive.
        _downloader.DownloadStarted += OnDownloadStarted;
    }

    private void OnDownloadStarted(object? sender, DownloadStartedEventArgs e)
    {
        // Adds the announced download size to the current cache size and excludes the current
        // package's folder from deletion.
        ClearCache(_currentPackageId, e.TotalBytesToReceive);
    }

    /// <summary>
    /// Does nothing by default; subclasses can override it to prepare before packages are handled.
    /// </summary>
    public virtual Task Initialize()
    {
        return Task.CompletedTask;
    }

    public async Task<InstallPackageResult> InstallPackage(int packageId, CancellationToken cancellationToken = default)
    {
        // The scope tags every log entry with PackageId, including entries from nested dependency
        // and superseded calls, which open their own scopes.
        using var _ = _logger.BeginScope(new Dictionary<string, object> { { "PackageId", packageId } });
        _logger.LogInformation("Установка пакета...");

        var result = new InstallPackageResult(packageId);
        result.Start();

        try
        {
            var rInstallInfo = await _packageService.GetInstallationInfo(packageId, cancellationToken);
            if (!rInstallInfo.IsSuccess)
            {
                result.SetError(rInstallInfo.Errors.FirstOrDefault()!);
                return result;
            }

            var installInfo = rInstallInfo.Value;
            _logger.LogInformation("Параметры пакета: {@PackageParams}.", installInfo);
            result.PackageType = installInfo.Type;
            result.PackageName = installInfo.Name;

            // Replaced packages are removed first, in ascending Order, and the first failed
            // removal stops the install with its error.
            if (installInfo.Superseded.Any())
            {
                result.Superseded = new List<UninstallPackageResult>();
                foreach (var superseded in installInfo.Superseded.OrderBy(e => e.Order))
                {
                    var r = await UninstallPackage(superseded.PackageId, cancellationToken);
                    result.Superseded.Add(r);
                    if (!r.IsSuccess)
                    {
                        result.SetError("Не удалось удалить заменяемый пакет.");
                        return result;
                    }
                }
            }

            // Dependencies are installed by recursion, each with its own pre- and post-detection,
            // and the first failure stops the parent install.
            if (installInfo.Dependencies.Any())
            {
                result.Dependencies = new List<InstallPackageResult>();
                foreach (var dependency in installInfo.Dependencies.OrderBy(e => e.Order))
                {
                    var r = await InstallPackage(dependency.PackageId, cancellationToken);
                    result.Dependencies.Add(r);
                    if (!r.IsSuccess)
                    {
                        result.SetError("Не удалось установить зависимость.");
                        return result;
                    }
                }
            }

            // A Failed detection only records an error and the install still goes on; only
            // Installed ends early as already installed.
            if (installInfo.DetectionMethod is not null)
            {
                var detect = await PackageDetect(packageId, installInfo.DetectionMethod);
                if (detect == PackageDetectionStatus.Failed)
                {
                    result.SetError("Не удалось определить установленность пакета.");
                }

                if (detect == PackageDetectionStatus.Installed)
                {
                    result.AlreadyInstalled();
                    return result;
                }
            }

            // Set only after the recursive calls have returned, so dependency installs cannot
            // overwrite them while this package's command runs.
            _currentPackageId = packageId;
            _packageDelete = false;
            Result<CommandResult> installResult;

            // Script packages run through ExecuteScript here; every other type goes to the
            // subclass's Install.
            if (installInfo.Type == PackageType.Script)
            {
                installResult = await ExecuteScript(packageId, installInfo.InstallCommand,
                    installInfo.InstallationTimeout, cancellationToken);
            }
            else
            {
                installResult = await Install(packageId, installInfo.InstallCommand, installInfo.InstallationTimeout,
                    installInfo.IsContentPresent, cancellationToken);
            }

            if (installResult.IsSuccess)
            {

                // True only if the command called GetCachePath, i.e. it took its content from the
                // cache.
                if (_packageDelete)
                {
                    ClearCache();
                }

                result.SetCommandResult(installResult, installInfo.Type == PackageType.Script);
                // IsSuccess is checked again because SetCommandResult can turn a finished command
                // into a failure, and post-detection runs only when it did not.
                if (result.IsSuccess && installInfo.DetectionMethod is not null)
                {
                    var detect = await PackageDetect(packageId, installInfo.DetectionMethod);
                    // After an install only Installed passes: both NotInstalled and Failed make
                    // the install fail verification.
                    if (detect != PackageDetectionStatus.Installed)
                    {
                        result.SetError("Установка пакета не прошла проверку.");
                        return result;
                    }
                }
            }
            else
            {
                result.SetError(installResult.Errors.FirstOrDefault()!);
            }
        }
        catch (Exception ex)
        {
            // Any exception becomes the error text, stack trace included, and the flow still
            // reaches End below.
            result.SetError(ex.ToString());
        }

        result.End();

        return result;
    }

    public async Task<UninstallPackageResult> UninstallPackage(int packageId,
        CancellationToken cancellationToken = default)
    {
        using var _ = _logger.BeginScope(new Dictionary<string, object> { { "PackageId", packageId } });
        _logger.LogInformation("Удаление пакета...");

        var result = new UninstallPackageResult(packageId);
        result.Start();

        try
        {
            var rUninstallInfo = await _packageService.GetUninstallationInfo<TUninstallCommand>(packageId, cancellationToken);
            if (!rUninstallInfo.IsSuccess)
            {
                result.SetError(rUninstallInfo.Errors.FirstOrDefault()!);
                return result;
            }

            var uninstallInfo = rUninstallInfo.Value;
            // Uninstall results always report the Application type, whatever the package type.
            result.PackageType = PackageType.Application;
            result.PackageName = uninstallInfo.Name;

            // Detection here runs without a null check on DetectionMethod, unlike the install
            // path. Failed records an error but goes on, and NotInstalled returns the result as
            // not found.
            var detect = await PackageDetect(packageId, uninstallInfo.DetectionMethod);
            if (detect == PackageDetectionStatus.Failed)
            {
                result.SetError("Не удалось определить установленность пакета.");
            }

            if (detect == PackageDetectionStatus.NotInstalled)
            {
                result.NotFound();
                return result;
            }

            _currentPackageId = packageId;
            _packageDelete = false;
            var uninstallResult = await Uninstall(packageId, uninstallInfo.UninstallCommand,
                uninstallInfo.UninstallationTimeout, cancellationToken);
            if (uninstallResult.IsSuccess)
            {

                if (_packageDelete)
                {
                    ClearCache();
                }

                result.SetCommandResult(uninstallResult, false);
                if (result.IsSuccess)
                {
                    // Post-check: NotInstalled counts as success, Installed fails the uninstall,
                    // and Failed records an error without returning early.
                    detect = await PackageDetect(packageId, uninstallInfo.DetectionMethod);
                    if (detect == PackageDetectionStatus.Failed)
                    {
                        result.SetError("Не удалось определить установленность пакета.");
                    }

                    if (detect == PackageDetectionStatus.Installed)
                    {
                        result.SetError("Пакет установлен после удаления.");
                        return result;
                    }
                }
            }
            else
            {
                result.SetError(uninstallResult.Errors.FirstOrDefault()!);
            }
        }
        catch (Exception ex)
        {
            result.SetError(ex.ToString());
        }

        result.End();

        return result;
    }

    /// <summary>
    /// Every detection also goes through UpdatePackageDetectionStatus, so the stored status follows
    /// the latest check.
    /// </summary>
    private async Task<PackageDetectionStatus> PackageDetect(int packageId, DetectionMethod detectionMethod)
    {
        var detect = await _packageDetectionService.Detect(detectionMethod);
        await UpdatePackageDetectionStatus(packageId, detect);
        return detect;
    }

    private async Task UpdatePackageDetectionStatus(int packageId, PackageDetectionStatus status)
    {
        // A new scope per update gives a short-lived DbContext, separate from this service's own
        // lifetime.
        using var scope = _serviceScopeFactory.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<IAgentDbContext>();
        var package = await dbContext.Packages.FirstOrDefaultAsync(p => p.Id == packageId);
        // Saves and publishes only when the row exists and the status really changed: going from
        // NotInstalled to Installed publishes once, and a repeated Installed publishes nothing.
        if (package is not null && package.DetectionStatus != status)
        {
            package.DetectionStatus = status;
            await dbContext.SaveChangesAsync();
            await _publisher.Publish(new PackageDetectionStatusChangedEvent(package));
        }
    }

    public async Task<Result<CommandResult>> ExecuteScript(int packageId, string installCommand, short timeout,
        CancellationToken cancellationToken = default)
    {
        var command = WindowsInstallCommand.Create(installCommand);
        // Script content comes from the distribution point under the script URL pattern and is
        // unpacked into the package's cache folder, which is passed to the command below.
        var rCachePath = await GetCachePath(packageId, "/software/scripts/script_{0}.selratia-script",
            cancellationToken);
        if (!rCachePath.IsSuccess)
        {
            // On failure, Map carries the errors over into a Result<CommandResult>, and the null
            // is never used as a value.
            return rCachePath.Map<string, CommandResult>(null!);
        }

        // The timeout is in minutes, so 30 gives 30 minutes; the linked token cancels when either
        // the caller cancels or the time runs out.
        using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(timeout));
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, cts.Token);
        try
        {
            var result = await _commandService.ExecuteAsync(command.InstallerPath, command.Arguments, null, rCachePath,
                cancellationToken: linkedCts.Token);
            return Result.Success(result);
        }
        catch (OperationCanceledException)
        {
            // Both caller cancellation and the timeout end up here, because both come through the
            // linked token.
            return Result.Error("Выполнение скрипта прервано или превышено максимальное время ожидания.");
        }
        catch (Exception ex)
        {
            return Result.Error($"Ошибка при выполнении скрипта.\n" + $"Детали: {ex}");
        }
    }

    protected async Task<Result<string>> GetCachePath(int packageId, string sourceUrlFormat,
        CancellationToken cancellationToken)
    {
        // Set before any I/O, so the flag is on even when a download or unpack below fails.
        _packageDelete = true;

        // Layout is <CacheDirectory>/<id>/<id>.zip; for package 42 the archive is
        // <cache>/42/42.zip and its contents are unpacked into <cache>/42.
        var cachePath = Path.Combine(_options.CacheDirectory, packageId.ToString());
        var filePath = Path.Combine(cachePath, $"{packageId}.zip");
        var needDownload = true;

        if (_fileSystem.Directory.Exists(cachePath))
        {
            // An existing folder is downloaded again only if a leftover archive is still there or
            // the folder is empty; otherwise the unpacked content is reused.
            needDownload = _fileSystem.File.Exists(filePath) ||
                           !_fileSystem.Directory.EnumerateFileSystemEntries(cachePath).Any();
        }
        else
        {
            _fileSystem.Directory.CreateDirectory(cachePath);
        }

        if (needDownload)
        {
            var dpBaseUrl = await _agentService.GetDpBaseUrl(cancellationToken);
            if (dpBaseUrl is null)
            {
                return Result.Error("Не удалось определить точку распространения.");
            }

            // The formatted path is appended to the base URL; with the script pattern and package
            // 42 it ends in /software/scripts/script_42.selratia-script.
            dpBaseUrl += string.Format(sourceUrlFormat, packageId);

            // Allows one re-download for a corrupt archive. The first InvalidDataException lowers
            // attempts to 0 and loops, and a second one goes to the general catch.
            var attempts = 1;
            while (true)
            {
                try
                {
                    // Download failures return at once; repeated attempts for them are left to the
                    // downloader's retry policy.
                    await _downloader.Download(dpBaseUrl, filePath, _options.DownloadRetryPolicy, cancellationToken);
                }
                catch (Exception ex)
                {
                    return Result.Error("При скачивании пакета из точки распространения произошла ошибка.\n" +
                                        $"Детали: {ex}");
                }

                try
                {
                    // Overwrite is on, so files left from an earlier partial unpack are replaced.
                    _fileSystem.ZipFile().ExtractToDirectory(filePath, cachePath, true);
                }
                catch (InvalidDataException ex) when (attempts > 0)
                {
                    _logger.LogError(ex,
                        "При распаковке архива пакета произошла ошибка. Возможно, файл архива поврежден. " +
                        "Инициирована повторная загрузка.");
                    attempts--;
                    continue;
                }
                catch (Exception ex)
                {
                    return Result.Error("При распаковке архива пакета произошла ошибка.\n" +
                                        $"Детали: {ex}");
                }

                break;
            }

            try
            {
                // Deleting the archive marks the folder as complete, so the next call sees content
                // without a zip and skips the download.
                _fileSystem.File.Delete(filePath);
            }
            catch (Exception ex)
            {
                return Result.Error("При удалении архива пакета произошла ошибка.\n" +
                                    $"Детали: {ex}");
            }
        }

        return Result.Success(cachePath);
    }

    /// <summary>
    /// Defaults of 0 mean no folder is excluded and no extra bytes are expected. Called that way
    /// after a command, even the package just used can be evicted if it is the oldest.
    /// </summary>
    private void ClearCache(int packageId = 0, long newFileSize = 0)
    {
        var directoryInfo = _fileSystem.DirectoryInfo.New(_options.CacheDirectory);
        var totalFilesSize = GetDirectorySize(directoryInfo) + newFileSize;
        // Long arithmetic keeps the byte count from overflowing: a limit of 100 MB gives 104857600
        // bytes.
        var maxCacheSize = _options.MaxCacheSizeMB * 1024L * 1024L;

        // Trimming starts when the total reaches the limit, equal included. For example, 90 MB
        // cached plus a 20 MB download against 100 MB starts eviction.
        if (maxCacheSize > totalFilesSize)
        {
            return;
        }

        var searchResults = directoryInfo.EnumerateDirectories();
        if (packageId > 0)
        {
            searchResults = searchResults.Where(d => d.Name != packageId.ToString());
        }

        // Oldest folders by creation time are deleted first, until the total falls below the
        // limit.
        searchResults = searchResults.OrderBy(d => d.CreationTime);
        foreach (var directory in searchResults)
        {
            try
            {
                var directorySize = GetDirectorySize(directory);
                directory.Delete(true);

                // Only the sizes of deleted folders are subtracted; a failed delete is logged and
                // the next folder is tried.
                totalFilesSize -= directorySize;
                if (maxCacheSize > totalFilesSize)
                {
                    return;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "При удалении пакета из кэша произошла ошибка.");
            }
        }
    }

    /// <summary>
    /// Splits at the first space and treats quotes like any other character. "setup.exe /quiet
    /// /norestart" gives ("setup.exe", "/quiet /norestart"), and a command with no space gives
    /// (command, "").
    /// </summary>
    public (string, string) ParseCommand(string command)
    {
        var firstSpaceIndex = command.IndexOf(' ');
        if (firstSpaceIndex < 0)
        {
            return (command, string.Empty);
        }

        var executable = command.Substring(0, firstSpaceIndex);
        var arguments = command[(firstSpaceIndex + 1)..];
        return (executable, arguments);
    }

    /// <summary>
    /// Adds up file lengths in parallel, including subfolders by default; Interlocked.Add keeps the
    /// shared sum correct across threads.
    /// </summary>
    public static long GetDirectorySize(IDirectoryInfo directory, SearchOption searchOption = SearchOption.AllDirectories)
    {
        long size = 0;

        Parallel.ForEach(directory.EnumerateFiles("*", searchOption), fileInfo =>
        {
            Interlocked.Add(ref size, fileInfo.Length);
        });

        return size;
    }
}
