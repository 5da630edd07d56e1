/*
 * Registers an AutoMapper mapping from the gRPC GetInventoryScriptResponse to
 * GetInventoryScriptResult by member name.
 */
namespace Selratia.Agent.Infrastructure.GrpcServices.InventoryService;

using Api.v1;
using Application.Common.Interfaces.InventoryService;
using AutoMapper;

internal class InventoryGrpcServiceProfile : Profile
{
    public InventoryGrpcServiceProfile()
    {
        CreateMap<GetInventoryScriptResponse, GetInventoryScriptResult>();
    }
}
