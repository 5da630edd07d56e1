using Remediations.Contracts;

namespace Selratia.Agent.Application.Remediations;

/// <summary>
/// Keeps one file per script id in CacheDir.
/// </summary>
public interface IScriptsCache
{
    string CacheDir { get; }

    /// <summary>
    /// Writes the script and returns its path, or null when it cannot be found afterwards.
    /// </summary>
    Task<string?> Add(ScriptDataDto scriptData, CancellationToken cancellationToken);

    Task Purge(CancellationToken cancellationToken);

    Task<string?> GetPath(int scriptId, CancellationToken cancellationToken);
}
