namespace Remediations.Contracts;

/// <summary>
/// Manual deployments are never scheduled by the agent.
/// </summary>
public enum RemediationScheduleType
{
    Manual,
    RunOnce,
    Calendar
}
