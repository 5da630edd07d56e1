/*
 * Immutable record holding two URIs and an API key string.
 */
namespace Selratia.SignalR.Contracts.DistributionPoint.Models;

public record SecretsInfo
{
    public Uri AuthUri { get; init; }
    public string ApiKey { get; init; }
    public Uri GetUri { get; init; }
}
