/*
 * Abstract record that holds a single Filename string; only derived records can be instantiated.
 */
namespace Selratia.SignalR.Contracts.DistributionPoint.Models;

public abstract record DeleteFromDistributionPoint
{
    public string Filename { get; init; }
}
