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

    public static Api.v1.Architecture ToDto(this Architecture value)
        => (Api.v1.Architecture)value;
}
