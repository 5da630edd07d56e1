/*
 * Implements IOsDeploymentService over the generated OsDeploymentService gRPC client, with three
 * operations keyed by deployment id. It fetches the deployment's actions, removes credentials-host
 * links by id, and reports the deployment outcome. Requests are built from plain parameters. Only
 * GetActions maps its response, through the profile that merges commands and packages into one
 * action list. RpcException propagates to the caller.
 */
using Ardalis.GuardClauses;
using AutoMapper;
using Selratia.Agent.Api.v1;
using Selratia.Agent.Application.Common.Interfaces.OsDeploymentService;
using Google.Protobuf.WellKnownTypes;
using Microsoft.Extensions.Logging;

namespace Selratia.Agent.Infrastructure.GrpcServices.OsDeploymentService
{
    public class OsDeploymentGrpcService : IOsDeploymentService
    {
        private readonly ILogger<OsDeploymentGrpcService> _logger;
        private readonly Api.v1.OsDeploymentService.OsDeploymentServiceClient _client;
        private readonly IMapper _mapper;

        public OsDeploymentGrpcService(
            ILogger<OsDeploymentGrpcService> logger, 
            Api.v1.OsDeploymentService.OsDeploymentServiceClient client, 
            IMapper mapper)
        {
            _logger = Guard.Against.Null(logger, nameof(logger));
            _client = Guard.Against.Null(client, nameof(client));
            _mapper = Guard.Against.Null(mapper, nameof(mapper));
        }

        public async Task<GetActionsResult> GetActions(int osDeploymentId, CancellationToken cancellationToken = default)
        {
            var result = await _client.GetActionsAsync(
                new GetActionsRequest
                {
                    OsDeploymentId = osDeploymentId
                },
                null, null, cancellationToken);

            // The result's Actions come from OsDeploymentGrpcServiceProfile, which merges commands
            // and packages.
            return _mapper.Map<GetActionsResult>(result);
        }
        
        public async Task DeleteCredentialsHosts(int osDeploymentId, IEnumerable<int> credentialsIds, CancellationToken cancellationToken = default)
        {
            var request = new DeleteCredentialsHostsRequest { OsDeploymentId = osDeploymentId };
            // CredentialsIds is a read-only repeated field, so the ids are added rather than
            // assigned. An empty sequence sends an empty list, while a null sequence makes
            // AddRange throw.
            request.CredentialsIds.AddRange(credentialsIds);
            
            await _client.DeleteCredentialsHostsAsync(request, null, null, cancellationToken);
        }
        
        public async Task HandleOsDeploymentResult(HandleOsDeploymentResultParam osDeploymentResult, CancellationToken cancellationToken = default)
        {
            // InvokedOn must be UTC for ToTimestamp, and Status goes through ToDto to the wire
            // enum. A null StatusDesc throws here, because protobuf string fields reject null.
            await _client.HandleResultAsync(new OsDeploymentResultRequest
            {
                OsDeploymentId = osDeploymentResult.OsDeploymentId,
                InvokedOn = osDeploymentResult.InvokedOn.ToTimestamp(),
                Status = osDeploymentResult.Status.ToDto(),
                StatusDesc = osDeploymentResult.StatusDesc
            }, null, null, cancellationToken);
        }
    }
}
