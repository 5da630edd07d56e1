/*
 * Holds a list of application deployments, each pairing an availability, an optional action and a
 * package description.
 */
using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.DesktopApp.Services.DeploymentService;

public record GetAvailableAppDeploymentsResult
{
    public IReadOnlyCollection<Deployment> Deployments { get; init; }

    public record Deployment
    {
        public DeploymentAvailability Availability { get; init; }
        
        public DeploymentAction? Action { get; init; }
        
        public Package Package { get; init; }
    }

    public record Package
    {
        public int Id { get; init; }
        
        public string AppName { get; init; }
        
        public string AppVendor { get; init; }
        
        public string AppVersion { get; init; }
        
        /// <summary>
        /// The only settable member, so detection status can change after the record is built; null
        /// means unspecified.
        /// </summary>
        public PackageDetectionStatus? DetectionStatus { get; set; }
    }
}
