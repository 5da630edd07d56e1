namespace Selratia.Agent.Application.Common.Interfaces.MaintanenceWindowService;

/// <summary>
/// The maintenance windows that apply to this computer.
/// </summary>
public interface IMaintenanceWindowService
{
    Task<GetMaintenanceWindowsResult> GetMaintenanceWindows(CancellationToken cancellationToken = default);
}
