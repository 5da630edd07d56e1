/*
 * Connects the agent to the deployment gRPC service. GetDeployments fetches the deployment list
 * and converts it with the maps in DeploymentGrpcServiceProfile. SendResult reports the outcome of
 * one package run against a deployment id.
 */
using Ardalis.GuardClauses;
using AutoMapper;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.Common.Interfaces.DeploymentService;
using Selratia.Agent.Application.Common.Interfaces.InstallerService;
using Google.Protobuf.WellKnownTypes;

namespace Selratia.Agent.Infrastructure.GrpcServices.DeploymentService;

public class DeploymentGrpcService : IDeploymentService
{
    private readonly Api.v1.DeploymentService.DeploymentServiceClient _client;
    private readonly ILogSerializer _logSerializer;
    private readonly IMapper _mapper;

    public DeploymentGrpcService(Api.v1.DeploymentService.DeploymentServiceClient client, ILogSerializer logSerializer, IMapper mapper)
    {
        _client = Ardalis.GuardClauses.Guard.Against.Null(client);
        _logSerializer = Ardalis.GuardClauses.Guard.Against.Null(logSerializer);
        _mapper = Ardalis.GuardClauses.Guard.Against.Null(mapper);
    }

    /// <summary>
    /// Sends an empty request; all conversion, including package selection, happens inside the
    /// mapper.
    /// </summary>
    public async Task<GetDeploymentsResult> GetDeployments(CancellationToken cancellationToken = default)
    {
        var result = await _client.GetDeploymentsAsync(
            new Empty(),
            cancellationToken: cancellationToken
            );

        return _mapper.Map<GetDeploymentsResult>(result);
    }

    public async Task SendResult(int deploymentId, bool uninstall, InstallerPackageResult result, CancellationToken cancellationToken = default)
    {
        // InvokedOn is taken from the result's EndTime. ExitCode is null when no command ran,
        // because CommandResult is null. Output holds the whole result as serialized by
        // ILogSerializer, not only the command output. The uninstall flag lets the server tell
        // removal results apart from installs.
        await _client.HandleResultAsync(new()
        {
            DeploymentId = deploymentId,
            InvokedOn = result.EndTime.ToTimestamp(),
            Status = result.Status.ToDto(),
            ExitCode = result.CommandResult?.ExitCode,
            Output = _logSerializer.Serialize(result),
            Uninstall = uninstall

        }, cancellationToken: cancellationToken);
    }
}
