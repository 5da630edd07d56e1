/*
 * MediatR command and handler that make the maintenance windows scheduler recompute its schedule
 * from the current UTC time.
 */
using Ardalis.GuardClauses;
using Selratia.Agent.Application.InstallerService;
using MediatR;

namespace Selratia.Agent.Application.MaintenanceWindows.Commands.ReloadMaintenanceWindows;

public record ReloadMaintenanceWindowsCommand : IRequest;

public class ReloadMaintenanceWindowsCommandHandler : IRequestHandler<ReloadMaintenanceWindowsCommand>
{
    private readonly MaintenanceWindowsScheduler _maintenanceWindowsScheduler;

    public ReloadMaintenanceWindowsCommandHandler(MaintenanceWindowsScheduler maintenanceWindowsScheduler)
    {
        _maintenanceWindowsScheduler = Guard.Against.Null(maintenanceWindowsScheduler);
    }

    public async Task Handle(ReloadMaintenanceWindowsCommand request, CancellationToken cancellationToken)
    {
        // Passes default instead of the request's cancellationToken, so cancelling the request
        // does not stop an update in progress.
        await _maintenanceWindowsScheduler.Update(DateTime.UtcNow, default);
    }
}
