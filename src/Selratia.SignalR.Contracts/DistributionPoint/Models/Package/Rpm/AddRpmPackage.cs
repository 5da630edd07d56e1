namespace Selratia.SignalR.Contracts.DistributionPoint.Models.Package.Rpm;

/// <summary>
/// RPM packages are signed with a tool set rather than a key file.
/// </summary>
public record AddRpmPackage : AddToDistributionPoint
{
    /// <summary>
    /// Набор утилит для подписи пакетов
    /// </summary>
    public RpmToolSet RpmToolSet { get; init; }
}
