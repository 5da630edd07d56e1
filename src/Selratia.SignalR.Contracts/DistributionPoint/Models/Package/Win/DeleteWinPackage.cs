/*
 * Win package delete message; only its record type distinguishes it from
 * DeleteFromDistributionPoint.
 */
namespace Selratia.SignalR.Contracts.DistributionPoint.Models.Package.Win
{
    public record DeleteWinPackage : DeleteFromDistributionPoint
    {
    }
}
