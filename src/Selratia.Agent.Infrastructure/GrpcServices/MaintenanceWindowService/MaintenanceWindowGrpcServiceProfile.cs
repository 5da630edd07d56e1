/*
 * Defines how the active-windows response becomes the application result, splitting each window's
 * StartWithDate timestamp into a date and a time of day.
 */
namespace Selratia.Agent.Infrastructure.GrpcServices.MaintenanceWindowService;

using Api.v1;
using Application.Common.Interfaces.MaintenanceWindowService;
using AutoMapper;

internal class MaintenanceWindowGrpcServiceProfile : Profile
{
    public MaintenanceWindowGrpcServiceProfile()
    {
        CreateMap<GetAllActiveResponse, GetMaintenanceWindowsResult>();
        
        // ToDateTime returns a UTC DateTime, so EffectiveDate and Start are UTC values, not local
        // ones.
        CreateMap<GetAllActiveResponse.Types.MaintenanceWindow, GetMaintenanceWindowsResult.MaintenanceWindow>()
            .ForMember(dest => dest.EffectiveDate, opt =>
                opt.MapFrom(src =>
                    DateOnly.FromDateTime(src.StartWithDate.ToDateTime())))
            .ForMember(dest => dest.Start, opt => 
                opt.MapFrom(src => 
                    TimeOnly.FromDateTime(src.StartWithDate.ToDateTime())));
    }
}
