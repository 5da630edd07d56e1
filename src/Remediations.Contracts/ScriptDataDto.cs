namespace Remediations.Contracts;

public record ScriptDataDto
{
    public required int Id { get; init; }
    /// <summary>
    /// The script is cached as "{Id}.{Extension}".
    /// </summary>
    public required string Extension { get; init; }
    public required string Body { get; init; }
    /// <summary>
    /// Run in the scripts cache folder, so it names the cached file, e.g. "bash 5.sh".
    /// </summary>
    public required string CommandLine { get; init; }
}
