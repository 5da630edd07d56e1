/*
 * Immutable record grouping a file name, remote path, connection settings and secrets; init-only
 * properties are set only during object initialization.
 */
namespace Selratia.SignalR.Contracts.DistributionPoint.Models;

public record Content
{
    public string FileName { get; init; }

    public ConnectionInfo ConnectionInfo { get; init; }

    public SecretsInfo Secrets { get; init; }

    public string RemotePath { get; init; }
}
