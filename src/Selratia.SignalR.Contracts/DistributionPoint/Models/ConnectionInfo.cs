/*
 * Immutable settings record where the rate limit defaults to zero and resumable to false.
 */
namespace Selratia.SignalR.Contracts.DistributionPoint.Models;

public record ConnectionInfo
{
    public uint RateLimit { get; init; } = 0;
    public bool Resumable { get; init; } = false;
}
