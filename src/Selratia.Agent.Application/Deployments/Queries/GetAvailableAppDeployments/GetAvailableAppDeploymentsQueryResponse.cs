/*
 * Response record for available app deployments, holding nested Deployment and Package records
 * that a private AutoMapper profile fills from the domain entities.
 */
namespace Selratia.Agent.Application.Deployments.Queries.GetAvailableAppDeployments;

using AutoMapper;
using Domain.Entities;
using Domain.Enums;

public record GetAvailableAppDeploymentsQueryResponse
{
    public IReadOnlyCollection<Deployment> Deployments { get; init; }

    private class Mapping : Profile
    {
        public Mapping()
        {
            // Members are matched by name; the Package property is mapped with the Package maps
            // declared below.
            CreateMap<Domain.Entities.Deployment, Deployment>();
            // Include sends any AppPackage found where a Package is mapped to the AppPackage map
            // on the next line.
            CreateMap<Domain.Entities.Package, Package>().Include<AppPackage, Package>();
            CreateMap<Domain.Entities.AppPackage, Package>();
        }
    }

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
        /// Unlike the init-only members, this nullable status has a public setter, so it can still
        /// change after mapping.
        /// </summary>
        public PackageDetectionStatus? DetectionStatus { get; set; }
    }
}
