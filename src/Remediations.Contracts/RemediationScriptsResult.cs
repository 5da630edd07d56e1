namespace Remediations.Contracts;

public record RemediationScriptsResult
{
    public RemediationScriptsResult(RemediationDto remediation)
    {
        RemediationId = remediation.Id;
    }

    public int RemediationId { get; init; }
    /// <summary>
    /// Null when the detection script could not be run.
    /// </summary>
    public RunCommandResultDto? DetectionResult { get; set; }
    /// <summary>
    /// Null unless detection failed and the fix script ran.
    /// </summary>
    public RunCommandResultDto? RemediationResult { get; set; }
}
