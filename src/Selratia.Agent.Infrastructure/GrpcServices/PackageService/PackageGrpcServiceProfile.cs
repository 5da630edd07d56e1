/*
 * Defines how package gRPC responses become application results. Strings from the wire become
 * domain detection methods and platform uninstall commands through their factories, and response
 * and dependency messages map member by member by name.
 */
using AutoMapper;
using Selratia.Agent.Api.v1;
using Selratia.Agent.Application.Common.Interfaces.PackageService;
using Selratia.Agent.Domain.Entities.Packages;

namespace Selratia.Agent.Infrastructure.GrpcServices.PackageService;

internal class PackageGrpcServiceProfile : Profile
{
    public PackageGrpcServiceProfile()
    {
        // A null string maps to a null detection method and never reaches the factory.
        CreateMap<string, DetectionMethod>()
            .ConvertUsing(s => s == null ? null : DetectionMethodFactory.Create(s));

        CreateMap<GetInstallationInfoResponse, GetInstallationInfoResult>();

        CreateMap<GetInstallationInfoResponse.Types.Dependency, GetInstallationInfoResult.Dependency>();

        CreateMap<string, WindowsUninstallCommand>()
            .ConvertUsing(s => WindowsUninstallCommand.Create(s));

        CreateMap<string, LinuxUninstallCommand>()
            .ConvertUsing(s => LinuxUninstallCommand.Create(s));

        CreateMap<GetUninstallationInfoResponse, GetUninstallationInfoResult<WindowsUninstallCommand>>();
        CreateMap<GetUninstallationInfoResponse, GetUninstallationInfoResult<LinuxUninstallCommand>>();
    }
}
