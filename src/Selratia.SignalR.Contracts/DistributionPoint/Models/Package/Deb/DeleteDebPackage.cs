namespace Selratia.SignalR.Contracts.DistributionPoint.Models.Package.Deb
{
    /// <summary>
    /// The file is located by its name in the repository, not by package identity.
    /// </summary>
    public record DeleteDebPackage : DeleteAptPackage
    {
        /// <summary>
        /// Имя конечного файла в репозитории
        /// </summary>
        public string NameInRepository { get; init; }
    }
}
