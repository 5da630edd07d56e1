/*
 * Carries a list of deployments, each holding one package of a fixed set of kinds, and the
 * AutoMapper profile that turns these records into domain entities. Offset timestamps become UTC
 * DateTime values, package kinds are mapped by their runtime type, and each deployment's package
 * is skipped and must be attached separately.
 */
using AutoMapper;
using Selratia.Agent.Domain.Entities;
using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.Application.Common.Interfaces.DeploymentService;

public record GetDeploymentsResult
{
    public IReadOnlyCollection<Deployment> Deployments { get; init; }

    public record Deployment
    {
        public int Id { get; init; }
        public DateTimeOffset StartAt { get; init; }
        public DateTimeOffset? DeadlineAt { get; init; }
        public DateTimeOffset? StopAt { get; init; }
        public DeploymentAvailability Availability { get; init; }
        /// <summary>
        /// Null means no action was given; the initializer only restates the default.
        /// </summary>
        public DeploymentAction? Action { get; init; } = null;
        public bool IgnoreMaintenanceWindows { get; init; }
        public bool InventoryRequired { get; init; }
        public Package Package { get; init; }
    }

    /// <summary>
    /// Abstract, so a package is always one of the four derived kinds below.
    /// </summary>
    public abstract record Package
    {
        public int Id { get; init; }
        public string Name { get; init; }
        public string Commentary { get; init; }
        public string DetectionMethod { get; init; }
    }

    public record AppPackage : Package
    {
        public string AppName { get; init; }
        public string AppVendor { get; init; }
        public string AppVersion { get; init; }
    }

    public record ScriptPackage : Package;

    public record WindowsCatalogPackage : Package;

    public record WindowsUpdatePackage : Package;

    private class Mapping : Profile
    {
        public Mapping()
        {
            // The UTC instant is kept and the offset dropped: 14:00 at +02:00 becomes 12:00.
            CreateMap<DateTimeOffset, DateTime>().ConvertUsing(d => d.UtcDateTime);
            // Package stays unset on the domain deployment, so callers must fill it themselves.
            CreateMap<Deployment, Domain.Entities.Deployment>()
                .ForMember(dest => dest.Package, opt => opt.Ignore());
            // Include picks the derived map by runtime type, so an AppPackage held as Package
            // still becomes a domain AppPackage.
            CreateMap<Package, Domain.Entities.Package>()
                .Include<AppPackage, Domain.Entities.AppPackage>()
                .Include<ScriptPackage, Domain.Entities.ScriptPackage>()
                .Include<WindowsCatalogPackage, Domain.Entities.WindowsCatalogPackage>()
                .Include<WindowsUpdatePackage, Domain.Entities.WindowsUpdatePackage>();
            // Each map named by Include needs its own CreateMap here.
            CreateMap<AppPackage, Domain.Entities.AppPackage>();
            CreateMap<ScriptPackage, Domain.Entities.ScriptPackage>();
            CreateMap<WindowsCatalogPackage, Domain.Entities.WindowsCatalogPackage>();
            CreateMap<WindowsUpdatePackage, Domain.Entities.WindowsUpdatePackage>();
        }
    }
}
