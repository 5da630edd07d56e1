/*
 * Positional record pairing a distribution point id with a configured flag; equality compares both
 * values.
 */
namespace Selratia.SignalR.Contracts.DistributionPoint.Models;

public record DistributionPointStatus(int DistributionPointId, bool IsConfigured);
