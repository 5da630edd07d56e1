/*
 * Pairs a deployment id with its script results; the result list starts empty when not
 * initialized.
 */
namespace Remediations.Contracts;

public record RemediationDeploymentResult
{
    public int DeploymentId { get; init; }
    public List<RemediationScriptsResult> Results { get; init; } = new List<RemediationScriptsResult>();
}
