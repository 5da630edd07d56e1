/*
 * Maps the deployment list reply to its domain form. Each deployment carries one package in a
 * protobuf oneof, so a custom resolver picks the domain package subtype from whichever case is
 * set. Protocol DeploymentAction values become a nullable domain enum, with None mapped to null.
 */
using Selratia.Agent.Api.v1;
using Selratia.Agent.Application.Common.Interfaces.DeploymentService;
using System;

namespace Selratia.Agent.Infrastructure.GrpcServices.DeploymentService;

internal class DeploymentGrpcServiceProfile : AutoMapper.Profile
{
    public DeploymentGrpcServiceProfile()
    {
        // Nested deployments are converted with the per-deployment map declared below.
        CreateMap<GetDeploymentsResponse, GetDeploymentsResult>();
        // PackageCase reports which of the four package messages is set. Each is mapped through
        // the context mapper into its matching domain subtype, using the package maps at the end
        // of this constructor. A deployment with no package set, or with any other case, throws
        // NotImplementedException, which fails the mapping of the whole list.
        CreateMap<GetDeploymentsResponse.Types.Deployment, GetDeploymentsResult.Deployment>()
            .ForMember(dest => dest.Package, opt => opt
            .MapFrom<GetDeploymentsResult.Package>((dto, _, _, ctx) => dto.PackageCase switch
            {
                GetDeploymentsResponse.Types.Deployment.PackageOneofCase.AppPackage =>
                ctx.Mapper.Map<GetDeploymentsResult.AppPackage>(dto.AppPackage),

                GetDeploymentsResponse.Types.Deployment.PackageOneofCase.ScriptPackage =>
                ctx.Mapper.Map<GetDeploymentsResult.ScriptPackage>(dto.ScriptPackage),

                GetDeploymentsResponse.Types.Deployment.PackageOneofCase.WindowsCatalogPackage =>
                ctx.Mapper.Map<GetDeploymentsResult.WindowsCatalogPackage>(dto.WindowsCatalogPackage),

                GetDeploymentsResponse.Types.Deployment.PackageOneofCase.WindowsUpdatePackage =>
                ctx.Mapper.Map<GetDeploymentsResult.WindowsUpdatePackage>(dto.WindowsUpdatePackage),

                _ => throw new NotImplementedException()
            }));

        // None means "no action" and yields null. Any other value, for example a set action, is
        // mapped into the non-nullable domain enum and then widened to the nullable result.
        CreateMap<DeploymentAction, Domain.Enums.DeploymentAction?>()
            .ConvertUsing((source, _, ctx)
                => source is not DeploymentAction.None
                ? ctx.Mapper.Map<DeploymentAction, Domain.Enums.DeploymentAction>(source)
                : default(Domain.Enums.DeploymentAction?));

        // Convention-based package maps that the oneof resolver above relies on; removing one
        // breaks mapping for that package kind.
        CreateMap<GetDeploymentsResponse.Types.AppPackage, GetDeploymentsResult.AppPackage>();
        CreateMap<GetDeploymentsResponse.Types.ScriptPackage, GetDeploymentsResult.ScriptPackage>();
        CreateMap<GetDeploymentsResponse.Types.WindowsCatalogPackage, GetDeploymentsResult.WindowsCatalogPackage>();
        CreateMap<GetDeploymentsResponse.Types.WindowsUpdatePackage, GetDeploymentsResult.WindowsUpdatePackage>();
    }
}
