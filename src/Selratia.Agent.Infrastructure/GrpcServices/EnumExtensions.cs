/*
 * Converts the agent's domain and application enums to their Api.v1 counterparts, each by a single
 * numeric cast with no lookup or range check.
 */
using Selratia.Agent.Application.Common.Interfaces.AgentService;
using Selratia.Agent.Application.Common.Interfaces.OsDeploymentService;
using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.Infrastructure.GrpcServices;

public static class EnumExtensions
{
    /// <summary>
    /// Direct casts: the domain and API enums must keep identical numeric values, or values are
    /// silently mistranslated.
    /// </summary>
    public static Api.v1.PlatformType ToDto(this PlatformType value)
        => (Api.v1.PlatformType)value;

    /// <summary>
    /// An Architecture value outside the API enum's range is not rejected; the cast passes the
    /// number through as is.
    /// </summary>
    public static Api.v1.Architecture ToDto(this Architecture value)
        => (Api.v1.Architecture)value;

    public static Api.v1.ConfigurationStatus ToDto(this ConfigurationStatus value)
        => (Api.v1.ConfigurationStatus)value;

    /// <summary>
    /// AgentDeploymentStatus starts at 1, so Deployed (1) becomes API value 1, and an unset 0 is
    /// passed on as 0.
    /// </summary>
    public static Api.v1.AgentDeploymentStatus ToDto(this AgentDeploymentStatus value)
        => (Api.v1.AgentDeploymentStatus)value;

    public static Api.v1.PackageDeploymentStatus ToDto(this PackageDeploymentStatus value)
        => (Api.v1.PackageDeploymentStatus)value;

    /// <summary>
    /// Failed (3) likewise becomes API value 3.
    /// </summary>
    public static Api.v1.OsDeploymentStatus ToDto(this OsDeploymentStatus value)
        => (Api.v1.OsDeploymentStatus)value;
}
