namespace Selratia.SignalR.Contracts.DistributionPoint.Models.Package.Rpm;

/// <summary>
/// The deletion also carries the tool set, as the addition does.
/// </summary>
public record DeleteRpmPackage : DeleteFromDistributionPoint
{
    /// <summary>
    /// Набор утилит для подписи пакетов
    /// </summary>
    public RpmToolSet RpmToolSet { get; init; }
}
