using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.Application.Common;

/// <summary>
/// The platform this agent runs on, as the server knows it (section "Platform").
/// </summary>
public record PlatformOptions
{
    public const string Section = "Platform";

    public PlatformType Type { get; init; }
    public Architecture Architecture { get; init; }
}
