/*
 * Abstract record that holds one Content; only derived records can be instantiated.
 */
namespace Selratia.SignalR.Contracts.DistributionPoint.Models;

public abstract record AddToDistributionPoint
{
    public Content Content { get; init; }
}
