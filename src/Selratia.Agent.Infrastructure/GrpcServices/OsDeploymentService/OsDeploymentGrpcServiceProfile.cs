/*
 * Configures AutoMapper for the actions response. Commands and packages are each mapped to their
 * application types and joined into one Actions sequence, while credentials hosts, commands and
 * packages map by member name.
 */
namespace Selratia.Agent.Infrastructure.GrpcServices.OsDeploymentService;

using Api.v1;
using Application.Common.Interfaces.OsDeploymentService;
using AutoMapper;

internal class OsDeploymentGrpcServiceProfile : Profile
{
    public OsDeploymentGrpcServiceProfile()
    {
        CreateMap<GetActionsResponse, GetActionsResult>()
            .ForMember(
                dest => dest.Actions,
                opt => opt.MapFrom((src, dest, member, context) =>
                    context.Mapper.Map<IEnumerable<GetActionsResult.Command>>(src.Commands)
                        .Union<GetActionsResult.Action>(
                            context.Mapper.Map<IEnumerable<GetActionsResult.Package>>(src.Packages))));

        CreateMap<GetActionsResponse.Types.CredentialsHost, GetActionsResult.CredentialsHost>();
        CreateMap<GetActionsResponse.Types.Command, GetActionsResult.Command>();
        CreateMap<GetActionsResponse.Types.Package, GetActionsResult.Package>();
    }
}
