/*
 * Groups remediations under a named pack with one timeout value; all members are required and
 * init-only.
 */
namespace Remediations.Contracts;

public record RemediationPackDto
{
    public required int Id { get; init; }
    public required string Name { get; init; }
    public required int Timeout { get; init; }
    public required IEnumerable<RemediationDto> Remediations { get; init; } = Array.Empty<RemediationDto>();
}
