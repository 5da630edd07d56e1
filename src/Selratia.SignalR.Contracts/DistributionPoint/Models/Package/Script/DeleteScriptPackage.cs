/*
 * Script package delete message; only its record type distinguishes it from
 * DeleteFromDistributionPoint.
 */
namespace Selratia.SignalR.Contracts.DistributionPoint.Models.Package.Script
{
    public record DeleteScriptPackage : DeleteFromDistributionPoint
    {
    }
}
