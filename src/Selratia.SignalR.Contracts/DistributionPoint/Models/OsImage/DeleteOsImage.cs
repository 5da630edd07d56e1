namespace Selratia.SignalR.Contracts.DistributionPoint.Models.OsImage
{
    /// <summary>
    /// Removes the OS image with this identifier from the distribution point.
    /// </summary>
    public record DeleteOsImage : DeleteFromDistributionPoint
    {
        /// <summary>
        /// Идентификатор образа ОС
        /// </summary>
        public int OsImageId { get; init; }
    }
}
