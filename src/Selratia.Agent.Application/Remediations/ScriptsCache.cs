/*
 * Stores remediation scripts as files named "<id>.<extension>" in a scripts folder under the
 * configured package cache directory, and resolves their full paths by id. A reentrant async lock
 * serializes Add, Purge and GetPath. Add calls GetPath while holding that lock, which is why the
 * lock must allow reentry. The folder is created on demand inside each operation.
 */
using System.Linq;
using System.IO.Abstractions;
using Ardalis.GuardClauses;
using Cogs.Threading;
using Selratia.Agent.Application.InstallerService;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Remediations.Contracts;

namespace Selratia.Agent.Application.Remediations;

/// <summary>
/// Кеширует ремедиации и обеспечивает обновления
/// </summary>
public class ScriptsCache : IScriptsCache
{
    private const string ScriptsCacheDir = "scripts";
    private readonly IDirectoryInfo _cacheDir;
    private readonly ILogger<ScriptsCache> _logger;
    public string CacheDir => _cacheDir.FullName;
    private readonly ReentrantAsyncLock _lock = new();

    public ScriptsCache(ILogger<ScriptsCache> logger, IFileSystem fileSystem, IOptions<PackageInstallationOptions> options)
    {
        var dirName = fileSystem.Path.Join(options.Value.CacheDirectory, ScriptsCacheDir);
        _cacheDir = fileSystem.DirectoryInfo.New(dirName);
        _logger = logger;
    }

    public async Task<string?> Add(ScriptDataDto scriptData, CancellationToken cancellationToken)
    {
        using var _ = _logger.BeginScope("{scriptId}", scriptData.Id);

        return await _lock.WithLockAsync(async () =>
        {
            // Recreated on every call in case the folder does not exist yet or was removed outside
            // this class.
            CreateCacheDir();
            // Deleting every "<id>.*" file first keeps one file per id even when the extension
            // changes, for example 5.ps1 replaced by 5.cmd; GetPath relies on that. The pattern
            // "5.*" does not match "55.ps1".
            foreach (var f in _cacheDir.GetFiles($"{scriptData.Id}.*"))
            {
                f.Delete();
            }

            await _cacheDir.File(
                    $"{scriptData.Id}.{scriptData.Extension}")
                .WriteAllTextAsync(scriptData.Body, cancellationToken);
            // Re-enters the lock this delegate already holds to resolve the path just written.
            return await GetPath(scriptData.Id, cancellationToken);
        }, cancellationToken);
    }

    public async Task Purge(CancellationToken cancellationToken)
    {
        await _lock.WithLockAsync(() =>
        {
            // Deletes the folder recursively, then recreates it empty.
            if (_cacheDir.Exists) _cacheDir.Delete(true);
            CreateCacheDir();
        }, cancellationToken);
    }

    public async Task<string?> GetPath(int scriptId, CancellationToken cancellationToken)
    {
        using var _ = _logger.BeginScope("{scriptId}", scriptId);

        return await _lock.WithLockAsync(() =>
        {
            try
            {
                CreateCacheDir();
                // в нормальной ситуации всегда странно получать два скрипта с одинаковым id 
                return _cacheDir.GetFiles($"{scriptId}.*").Single().FullName;
            }
            catch (InvalidOperationException e)
            {
                // Single throws InvalidOperationException for zero or several matches. Both cases
                // become null for the caller, and ApplyingRemediationJob treats null as a failed
                // cache.
                _logger.LogError(e, "Multiple or no files for the script");
                return null;
            }
        }, cancellationToken);
    }

    private void CreateCacheDir()
    {
        if (!_cacheDir.Exists) _cacheDir.Create();
    }
}
