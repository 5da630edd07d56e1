namespace Selratia.SignalR.Contracts.DistributionPoint.Models.Package
{
    /// <summary>
    /// Abstract base for the Deb and Alt add messages, which both carry the repository signing key.
    /// </summary>
    public abstract record AddAptPackage : AddToDistributionPoint
    {
        /// <summary>
        /// Информация о файле с ключом для подписи репозитория
        /// </summary>
        public SecretsInfo GpgSecretsInfo { get; init; }
    }
}
