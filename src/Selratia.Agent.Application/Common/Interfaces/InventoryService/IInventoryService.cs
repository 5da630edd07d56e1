using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.Application.Common.Interfaces.InventoryService;

/// <summary>
/// The platform's inventory script and the upload of what it collects.
/// </summary>
public interface IInventoryService
{
    Task<bool> HasNewerInventoryScript(PlatformType platformType, DateTime modifiedDate, CancellationToken cancellationToken = default);

    Task<GetInventoryScriptResult> GetInventoryScript(PlatformType platformType, CancellationToken cancellationToken = default);

    Task SendInventory(int scenarioId, string data, CancellationToken cancellationToken = default);
}
