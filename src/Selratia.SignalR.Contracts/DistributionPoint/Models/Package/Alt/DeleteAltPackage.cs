namespace Selratia.SignalR.Contracts.DistributionPoint.Models.Package.Alt
{
    /// <summary>
    /// Both architecture and file name are needed to locate the file, and both stay settable.
    /// </summary>
    public record DeleteAltPackage : DeleteAptPackage
    {
        /// <summary>
        /// Архитектура пакета
        /// </summary>
        public string Architecture { get; set; }

        /// <summary>
        /// Имя файла пакета в репозитории
        /// </summary>
        public string FileName { get; set; }
    }
}
