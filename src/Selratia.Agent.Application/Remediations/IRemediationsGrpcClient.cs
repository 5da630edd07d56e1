/*
 * Declares the server calls the remediation code uses: fetching a pack by id, listing this
 * computer's remediation deployments and sending back a deployment's result.
 */
using Remediations.Contracts;

namespace Selratia.Agent.Application.Remediations;

/// <summary>
/// The server's remediation calls.
/// </summary>
public interface IRemediationsGrpcClient
{
    Task<RemediationPackDto> GetPack(int packId, CancellationToken cancelToken = default);

    Task<IEnumerable<RemediationDeploymentDto>> GetDeployments(CancellationToken cancelToken = default);

    Task SendDeploymentResult(RemediationDeploymentResult result, CancellationToken cancelToken = default);
}
