/*
 * Holds one script run's exit code, its start and exit times, and both output streams, which are
 * empty by default.
 */
namespace Remediations.Contracts;

public record RunCommandResultDto
{
    public int ExitCode { get; init; }
    public DateTimeOffset StartTime { get; init; }
    public DateTimeOffset ExitTime { get; init; }
    public string StandardOutput { get; init; } = string.Empty;
    public string StandardError { get; init; } = string.Empty;
}
