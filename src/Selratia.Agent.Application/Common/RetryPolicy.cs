namespace Selratia.Agent.Application.Common;

/// <summary>
/// How often a download is tried again and how long each attempt may wait.
/// </summary>
public record RetryPolicy
{
    public int MaxAttempts { get; init; }
    public TimeSpan Delay { get; init; }
}
