/*
 * Wraps the remediation gRPC client for the application layer. Requests carry a pack id or no
 * data, and AutoMapper maps the responses to contract DTOs using RemediationsMapping. Deployment
 * results go the other way: the result is mapped to the wire message before it is sent. RPC
 * failures are not caught here and reach the caller as RpcException.
 */
using AutoMapper;
using Selratia.Agent.Api.v1;
using Selratia.Agent.Application.Remediations;
using Remediations.Contracts;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Selratia.Agent.Infrastructure.GrpcServices.RemediationsClient;

public class RemediationsGrpcClient : IRemediationsGrpcClient
{
    private readonly RemediationService.RemediationServiceClient _client;
    private readonly IMapper _mapper;

    public RemediationsGrpcClient(RemediationService.RemediationServiceClient client, IMapper mapper)
    {
        _client = client;
        _mapper = mapper;
    }

    public async Task<RemediationPackDto> GetPack(int packId, CancellationToken cancelToken = default)
    {
        var pack = await _client.GetRemediationPackDataAsync(new RemediationPackDataRequest { PackId = packId }, cancellationToken: cancelToken);

        return _mapper.Map<RemediationPackDto>(pack);
    }

    public async Task<IEnumerable<RemediationDeploymentDto>> GetDeployments(CancellationToken cancelToken = default)
    {
        var response = await _client.GetRemediationDeploymentsAsync(new RemediationDeploymentsRequest(), cancellationToken: cancelToken);

        // Only the Deployments collection of the response is mapped, and each element converts
        // through the RemediationDeployment map.
        return _mapper.Map<IEnumerable<RemediationDeploymentDto>>(response.Deployments);
    }

    public async Task SendDeploymentResult(RemediationDeploymentResult result, CancellationToken cancelToken = default)
    {
        var res = _mapper.Map<RemediationDeploymentResultData>(result);

        await _client.ReceiveRemediationDeploymentResultAsync(res, cancellationToken: cancelToken);
    }
}
