/*
 * Alt package add message: inherited signing-key info plus a settable, not init-only,
 * architecture.
 */
namespace Selratia.SignalR.Contracts.DistributionPoint.Models.Package.Alt
{
    public record AddAltPackage : AddAptPackage
    {
        /// <summary>
        /// Архитектура пакета
        /// </summary>
        public string Architecture { get; set; }
    }
}
