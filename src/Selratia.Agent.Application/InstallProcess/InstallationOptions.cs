namespace Selratia.Agent.Application.InstallProcess;

/// <summary>
/// Pauses of the registration and configuration (section "Installation").
/// </summary>
public record InstallationOptions
{
    public const string Section = "Installation";

    /// <summary>
    /// Pause before a server call that could not reach the server is tried again.
    /// </summary>
    public TimeSpan DelayRetryApiRequest { get; init; }

    /// <summary>
    /// Pause between two questions about a pending registration.
    /// </summary>
    public TimeSpan DelayRetryRegistrationResultRequest { get; init; }
}
