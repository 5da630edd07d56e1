namespace Selratia.SignalR.Contracts.DistributionPoint.Models.OsImage
{
    /// <summary>
    /// Adds an OS image, identified by its numeric identifier.
    /// </summary>
    public record AddOsImage : AddToDistributionPoint
    {
        /// <summary>
        /// Идентификатор образа ОС
        /// </summary>
        public int OsImageId { get; init; }
    }
}
