namespace Selratia.SignalR.Contracts.DistributionPoint.Models.Package
{
    /// <summary>
    /// Abstract base for the Deb and Alt delete messages, which need the signing key to re-sign the
    /// repository.
    /// </summary>
    public abstract record DeleteAptPackage
    {
        /// <summary>
        /// Информация о файлах с ключом для подписи репозитория
        /// </summary>
        public SecretsInfo SecretsInfo { get; init; }
    }
}
