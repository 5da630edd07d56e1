/*
 * Positional record wrapping a single Content value; equality compares that Content.
 */
namespace Selratia.SignalR.Contracts.DistributionPoint.Models.ServiceRepository;

public record DeployServiceRepository(Content Content);
