namespace Selratia.SignalR.Contracts.DistributionPoint.Models.Package.Rpm;

/// <summary>
/// Набор утилит для подписи пакетов
/// </summary>
public record RpmToolSet;
