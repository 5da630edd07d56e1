/*
 * Script package add message; only its record type distinguishes it from AddToDistributionPoint.
 */
namespace Selratia.SignalR.Contracts.DistributionPoint.Models.Package.Script
{
    public record AddScriptPackage : AddToDistributionPoint
    {
    }
}
