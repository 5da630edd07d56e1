/*
 * Registers AutoMapper maps from the GPG-key and remote-control-config replies to the domain types
 * that AgentGrpcService returns, with members matched by convention.
 */
using Selratia.Agent.Api.v1;
using Selratia.Agent.Application.Common.Interfaces.AgentService;

namespace Selratia.Agent.Infrastructure.GrpcServices.AgentService;

internal class AgentGrpcServiceProfile : AutoMapper.Profile
{
    public AgentGrpcServiceProfile()
    {
        CreateMap<GetGpgKeyResponse, GpgKey>();
        CreateMap<GetRemoteControlConfigResponse, RemoteControlConfig>();
    }
}
