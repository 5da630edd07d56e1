namespace Selratia.Agent.Application.Common;

/// <summary>
/// Outcome of one command run: exit code, both output streams and when it started and ended.
/// </summary>
public record CommandResult(
    int ExitCode,
    string StandardOutput,
    string StandardError,
    DateTimeOffset StartTime,
    DateTimeOffset ExitTime);
