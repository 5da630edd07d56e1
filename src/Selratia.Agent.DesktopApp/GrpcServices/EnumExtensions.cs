namespace Selratia.Agent.DesktopApp.GrpcServices;

using Domain = Selratia.Agent.Domain.Enums;
using Grpc = Selratia.Agent.Service;

public static class EnumExtensions
{
    public static Domain.DeploymentAvailability ToDomain(this Grpc.DeploymentAvailability value)
    {
        // A plain numeric cast, so the two enums must keep matching numbers; a value the domain
        // enum lacks passes through unchecked.
        return (Domain.DeploymentAvailability)value;
    }
    
    public static Domain.DeploymentAction? ToDomain(this Grpc.DeploymentAction value)
    {
        // Unspecified becomes null so callers can tell "not set" from a real action, while any
        // value not listed throws ArgumentOutOfRangeException.
        return value switch
        {
            Grpc.DeploymentAction.Unspecified => null,
            Grpc.DeploymentAction.Install => Domain.DeploymentAction.Install,
            Grpc.DeploymentAction.Uninstall => Domain.DeploymentAction.Uninstall,
            _ => throw new ArgumentOutOfRangeException(nameof(value))
        };
    }
    
    public static Domain.PackageDetectionStatus? ToDomain(this Grpc.PackageDetectionStatus value)
    {
        // Same rule as for actions: Unspecified gives null, unknown values throw, and Notinstalled
        // maps to NotInstalled.
        return value switch
        {
            Grpc.PackageDetectionStatus.Unspecified => null,
            Grpc.PackageDetectionStatus.Installed => Domain.PackageDetectionStatus.Installed,
            Grpc.PackageDetectionStatus.Notinstalled => Domain.PackageDetectionStatus.NotInstalled,
            Grpc.PackageDetectionStatus.Failed => Domain.PackageDetectionStatus.Failed,
            _ => throw new ArgumentOutOfRangeException(nameof(value))
        };
    }
}
