/*
 * Registers AutoMapper conversions between protobuf Timestamp and .NET date types, so that gRPC
 * mapping profiles convert timestamp members automatically.
 */
using AutoMapper;
using Google.Protobuf.WellKnownTypes;
using System;

namespace Selratia.Agent.Infrastructure.GrpcServices;

internal class GrpcServiceProfile : Profile
{
    public GrpcServiceProfile()
    {
        CreateMap<Timestamp, DateTimeOffset>().ConvertUsing(x => x.ToDateTimeOffset());
        // ToDateTime yields a DateTime of UTC kind.
        CreateMap<Timestamp, DateTime>().ConvertUsing(x => x.ToDateTime());

        CreateMap<DateTimeOffset, Timestamp>().ConvertUsing(x => x.ToTimestamp());
    }
}
