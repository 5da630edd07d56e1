/*
 * Describes one scheduled deployment of a remediation pack as an immutable record; every property
 * is required and init-only, so each object initializer must set all nine values.
 */
namespace Remediations.Contracts;

public record RemediationDeploymentDto
{
    public required int Id { get; init; }
    public required string Name { get; init; }
    public required DateTimeOffset StartAt { get; init; }
    public required DateTimeOffset StopAt { get; init; }
    public required int PackId { get; init; }
    public required bool DetectOnly { get; init; }
    public required RemediationScheduleType ScheduleType { get; init; }
    public required string CronExpression { get; init; }
    public required string Comment { get; init; }
}
