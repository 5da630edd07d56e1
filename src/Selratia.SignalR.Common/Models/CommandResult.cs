/*
 * Record for one command run: a success flag, an exit code, captured output and error text, and
 * two timestamps.
 */
namespace Selratia.SignalR.Common.Models;

public record CommandResult
{
    public bool Success { get; set; }

    public int ExitCode { get; set; }

    public string StdOut { get; set; }

    public string StdErr { get; set; }

    public DateTimeOffset Started { get; set; }

    public DateTimeOffset Executed { get; set; }
}
