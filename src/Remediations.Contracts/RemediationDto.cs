/*
 * Describes one remediation as a detection script paired with a remediation script; every property
 * is required and init-only.
 */
namespace Remediations.Contracts;

public record RemediationDto
{
    public required int Id { get; init; }
    public required string Name { get; init; }
    public required ScriptDataDto DetectionScript { get; init; }
    public required ScriptDataDto RemediationScript { get; init; }
    public required decimal Order { get; init; }
}
