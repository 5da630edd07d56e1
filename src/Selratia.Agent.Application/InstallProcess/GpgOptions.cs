namespace Selratia.Agent.Application.InstallProcess;

/// <summary>
/// Settings of the GPG key step (section "Gpg").
/// </summary>
public record GpgOptions
{
    public const string Section = "Gpg";

    public TimeSpan InstallCommandTimeout { get; init; }
}
