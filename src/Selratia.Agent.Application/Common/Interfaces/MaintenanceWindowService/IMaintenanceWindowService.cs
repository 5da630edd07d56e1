namespace Selratia.Agent.Application.Common.Interfaces.MaintenanceWindowService;

/// <summary>
/// The maintenance windows that apply to this computer.
/// </summary>
public interface IMaintenanceWindowService
{
    Task<GetMaintenanceWindowsResult> GetMaintenanceWindows(CancellationToken cancellationToken = default);
}
