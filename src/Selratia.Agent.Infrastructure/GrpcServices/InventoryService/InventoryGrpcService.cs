/*
 * Implements IInventoryService over the generated InventoryService gRPC client. It asks whether a
 * newer inventory script exists for a platform, downloads the script with its modification date,
 * and uploads inventory data for a scenario. Each method converts domain values to request
 * messages, with the platform enum going through ToDto and DateTime through ToTimestamp. Calls
 * pass null headers and deadline with the caller's cancellation token, and RpcException propagates
 * to the caller.
 */
using Ardalis.GuardClauses;
using AutoMapper;
using Selratia.Agent.Api.v1;
using Selratia.Agent.Application.Common.Interfaces.InventoryService;
using Selratia.Agent.Domain.Enums;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Microsoft.Extensions.Logging;
using DateTime = System.DateTime;
using PlatformType = Selratia.Agent.Domain.Enums.PlatformType;

namespace Selratia.Agent.Infrastructure.GrpcServices.InventoryService
{
    public class InventoryGrpcService : BaseGrpcService, IInventoryService
    {
        private readonly ILogger<InventoryGrpcService> _logger;
        private readonly Api.v1.InventoryService.InventoryServiceClient _client;
        private readonly IMapper _mapper;

        public InventoryGrpcService(
            ILogger<InventoryGrpcService> logger,
            Api.v1.InventoryService.InventoryServiceClient client,
            IMapper mapper)
        {
            _logger = Guard.Against.Null(logger, nameof(logger));
            _client = Guard.Against.Null(client, nameof(client));
            _mapper = Guard.Against.Null(mapper, nameof(mapper));
        }

        public async Task<bool> HasNewerInventoryScript(PlatformType platformType, DateTime modifiedDate,
            CancellationToken cancellationToken = default)
        {
            // The two nulls are headers and deadline. ToTimestamp accepts only a UTC DateTime;
            // Google.Protobuf throws ArgumentException for other kinds.
            var r = await _client.HasNewerInventoryScriptAsync(
                new HasNewerInventoryScriptRequest
                {
                    PlatformType = platformType.ToDto(), ModifiedDate = modifiedDate.ToTimestamp()
                },
                null, null, cancellationToken);

            return r.Available;
        }

        public async Task<GetInventoryScriptResult> GetInventoryScript(PlatformType platformType,
            CancellationToken cancellationToken = default)
        {
            var r = await _client.GetInventoryScriptAsync(
                new GetInventoryScriptRequest
                {
                    PlatformType = platformType.ToDto()
                }, null, null, cancellationToken);

            // The result is built by hand: ToDateTime yields a UTC DateTime, and ToByteArray
            // copies the ByteString contents into a new array.
            return new GetInventoryScriptResult(r.ModifiedDate.ToDateTime(), r.Data.ToByteArray());
        }

        public async Task SendInventory(int scenarioId, string data, CancellationToken cancellationToken = default)
        {
            // The task completes when the server replies, and the reply message is ignored.
            await _client.SendInventoryAsync(new SendInventoryRequest
            {
                ScenarioId = scenarioId,
                Data = data
            }, null, null, cancellationToken);
        }
    }
}
