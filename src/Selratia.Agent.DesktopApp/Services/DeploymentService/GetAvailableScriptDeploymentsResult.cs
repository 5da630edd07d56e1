/*
 * Holds a list of script deployments, each pairing an availability with a package given by id,
 * name and commentary, with no action or detection status.
 */
using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.DesktopApp.Services.DeploymentService;

public record GetAvailableScriptDeploymentsResult
{
    public IReadOnlyCollection<Deployment> Deployments { get; init; }
    
    public record Deployment
    {
        public DeploymentAvailability Availability { get; init; }
        
        public Package Package { get; init; }
    }

    public record Package
    {
        public int Id { get; init; }
        
        public string Name { get; init; }
        
        public string Commentary { get; init; }
    }
}
