/*
 * Wraps a read-only collection of maintenance windows, each giving an effective date, a start
 * time, a DurationMin value, an IsGMT flag and an optional recurrence rule.
 */
namespace Selratia.Agent.Application.Common.Interfaces.MaintenanceWindowService;

public record GetMaintenanceWindowsResult
{
    public IReadOnlyCollection<MaintenanceWindow> MaintenanceWindows { get; init; } = null!;
    
    public record MaintenanceWindow
    {
        public DateOnly EffectiveDate { get; init; }
        public TimeOnly Start { get; init; }
        public int DurationMin { get; init; }
        public bool IsGMT { get; init; }
        public string? RecurrenceRule { get; init; }
    }
}
