/*
 * Deb package add message declaring nothing beyond the inherited signing-key information.
 */
namespace Selratia.SignalR.Contracts.DistributionPoint.Models.Package.Deb
{
    public record AddDebPackage : AddAptPackage
    {
    }
}
