/*
 * Fetches all active maintenance windows from the gRPC MaintenanceWindowService by sending an
 * empty request. AutoMapper then maps the response to GetMaintenanceWindowsResult, using the
 * mappings in MaintenanceWindowGrpcServiceProfile.
 */
using Ardalis.GuardClauses;
using AutoMapper;
using Selratia.Agent.Api.v1;
using Selratia.Agent.Application.Common.Interfaces.MaintenanceWindowService;
using Google.Protobuf.WellKnownTypes;

namespace Selratia.Agent.Infrastructure.GrpcServices.MaintenanceWindowService
{
    public class MaintenanceWindowGrpcService : IMaintenanceWindowService
    {
        private readonly Api.v1.MaintenanceWindowService.MaintenanceWindowServiceClient _client;
        private readonly IMapper _mapper;

        public MaintenanceWindowGrpcService(
            Api.v1.MaintenanceWindowService.MaintenanceWindowServiceClient client,
            IMapper mapper)
        {
            _client = Guard.Against.Null(client, nameof(client));
            _mapper = Guard.Against.Null(mapper, nameof(mapper));
        }

        public async Task<GetMaintenanceWindowsResult> GetMaintenanceWindows(CancellationToken cancellationToken = default)
        {
            var result = await _client.GetAllActiveAsync(new Empty(), null, null, cancellationToken);

            // AutoMapper throws at this call if no mapping from GetAllActiveResponse is
            // configured.
            return _mapper.Map<GetMaintenanceWindowsResult>(result);
        }
    }
}
