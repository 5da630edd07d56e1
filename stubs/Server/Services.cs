// Plain stand-in for the management server, which is not rebuilt here: the server API's services.
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Grpc.Core.Interceptors;
using Selratia.Agent.Api.v1;
using Selratia.SignalR.Common.Constants;

namespace Selratia.Agent.StandIn;

/// <summary>
/// Prints every call with its request, and refuses calls from unknown agents once registration is
/// behind them.
/// </summary>
public class CallPrinter(Agents agents) : Interceptor
{
    public override async Task<TResponse> UnaryServerHandler<TRequest, TResponse>(TRequest request, ServerCallContext context,
        UnaryServerMethod<TRequest, TResponse> continuation)
    {
        var id = context.RequestHeaders.GetValue(Names.AgentIdName.ToLowerInvariant());
        var secret = context.RequestHeaders.GetValue(Names.AgentSecretName.ToLowerInvariant());
        Console.WriteLine($"{DateTime.Now:HH:mm:ss} gRPC {context.Method} agent={id} {request}");
        if (!context.Method.StartsWith("/AgentApi.v1.AgentService/Register") && !agents.IsKnown(id, secret))
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss}   -> отказано: агент {id} неизвестен");
            throw new RpcException(new Status(StatusCode.Unauthenticated, $"Агент {id} не найден."));
        }
        TResponse response;
        try
        {
            response = await continuation(request, context);
        }
        catch (RpcException ex)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss}   -> {ex.StatusCode}: {ex.Status.Detail}");
            throw;
        }
        if (response is not Empty)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss}   -> {response}");
        }
        return response;
    }
}

public class AgentApi(Scenario scenario, Agents agents) : AgentService.AgentServiceBase
{
    private static readonly Empty Done = new();

    private Task<RegisterResponse> Register()
    {
        var (id, secret, accepted) = agents.Register();
        return Task.FromResult(new RegisterResponse { AgentId = id, Secret = secret, Accepted = accepted });
    }

    public override Task<RegisterResponse> Register(RegisterRequest request, ServerCallContext context) => Register();

    public override Task<RegisterResponse> RegisterOsDeployment(RegisterOsDeploymentRequest request, ServerCallContext context) => Register();

    public override Task<RegisterResponse> RegisterAgentDeployment(RegisterAgentDeploymentRequest request, ServerCallContext context) => Register();

    public override Task<ReregisterResponse> Reregister(ReregisterRequest request, ServerCallContext context)
        => Task.FromResult(new ReregisterResponse
        {
            Accepted = agents.Poll(int.Parse(context.RequestHeaders.GetValue(Names.AgentIdName.ToLowerInvariant())!))
        });

    public override Task<Empty> HandleAgentDeploymentResult(AgentDeploymentResultRequest request, ServerCallContext context) => Task.FromResult(Done);

    public override Task<Empty> UpdateConfigurationStatus(UpdateConfigurationStatusRequest request, ServerCallContext context) => Task.FromResult(Done);

    public override Task<GetDpBaseUrlResponse> GetDpBaseUrl(Empty request, ServerCallContext context)
        => Task.FromResult(scenario.Reply<GetDpBaseUrlResponse>("dpBaseUrl"));

    public override Task<GetSourceListResponse> GetSourceList(Empty request, ServerCallContext context)
        => Task.FromResult(scenario.Reply<GetSourceListResponse>("sourceList"));

    public override Task<GetGpgKeyResponse> GetGpgKey(Empty request, ServerCallContext context)
        => Task.FromResult(scenario.Reply<GetGpgKeyResponse>("gpgKey"));

    public override Task<GetRemoteControlConfigResponse> GetRemoteControlConfig(Empty request, ServerCallContext context)
        => Task.FromResult(scenario.Reply<GetRemoteControlConfigResponse>("remoteControlConfig"));
}

public class DeploymentApi(Scenario scenario) : DeploymentService.DeploymentServiceBase
{
    public override Task<GetDeploymentsResponse> GetDeployments(Empty request, ServerCallContext context)
        => Task.FromResult(scenario.Reply<GetDeploymentsResponse>("deployments"));

    public override Task<Empty> HandleResult(DeploymentResultRequest request, ServerCallContext context) => Task.FromResult(new Empty());
}

public class PackageApi(Scenario scenario) : PackageService.PackageServiceBase
{
    public override Task<GetInstallationInfoResponse> GetInstallationInfo(GetInstallationInfoRequest request, ServerCallContext context)
        => Task.FromResult(scenario.Reply<GetInstallationInfoResponse>("installationInfo", request.PackageId));

    public override Task<GetUninstallationInfoResponse> GetUninstallationInfo(GetUninstallationInfoRequest request, ServerCallContext context)
        => Task.FromResult(scenario.Reply<GetUninstallationInfoResponse>("uninstallationInfo", request.PackageId));
}

public class PlatformApi(Scenario scenario) : PlatformService.PlatformServiceBase
{
    public override Task<GetCommandsResponse> GetCommands(GetCommandsRequest request, ServerCallContext context)
        => Task.FromResult(scenario.Reply<GetCommandsResponse>("commands", request.PlatformType));
}

public class InventoryApi(Scenario scenario) : InventoryService.InventoryServiceBase
{
    private Timestamp ModifiedDate => Timestamp.FromDateTimeOffset(scenario["inventoryScript"].GetProperty("modifiedDate").GetDateTimeOffset());

    public override Task<HasNewerInventoryScriptResponse> HasNewerInventoryScript(HasNewerInventoryScriptRequest request, ServerCallContext context)
        => Task.FromResult(new HasNewerInventoryScriptResponse { Available = request.ModifiedDate < ModifiedDate });

    public override Task<GetInventoryScriptResponse> GetInventoryScript(GetInventoryScriptRequest request, ServerCallContext context)
        => Task.FromResult(new GetInventoryScriptResponse
        {
            ModifiedDate = ModifiedDate,
            Data = Google.Protobuf.ByteString.CopyFrom(scenario.File(scenario["inventoryScript"].GetProperty("file").GetString()!))
        });

    public override Task<Empty> SendInventory(SendInventoryRequest request, ServerCallContext context) => Task.FromResult(new Empty());
}

public class MaintenanceWindowApi(Scenario scenario) : MaintenanceWindowService.MaintenanceWindowServiceBase
{
    public override Task<GetAllActiveResponse> GetAllActive(Empty request, ServerCallContext context)
        => Task.FromResult(scenario.Reply<GetAllActiveResponse>("maintenanceWindows"));
}

public class OsDeploymentApi(Scenario scenario) : OsDeploymentService.OsDeploymentServiceBase
{
    public override Task<GetActionsResponse> GetActions(GetActionsRequest request, ServerCallContext context)
        => Task.FromResult(scenario.Reply<GetActionsResponse>("osDeployments", request.OsDeploymentId));

    public override Task<Empty> DeleteCredentialsHosts(DeleteCredentialsHostsRequest request, ServerCallContext context) => Task.FromResult(new Empty());

    public override Task<Empty> HandleResult(OsDeploymentResultRequest request, ServerCallContext context) => Task.FromResult(new Empty());
}

public class RemediationApi(Scenario scenario) : RemediationService.RemediationServiceBase
{
    public override Task<RemediationPackDataResponse> GetRemediationPackData(RemediationPackDataRequest request, ServerCallContext context)
        => Task.FromResult(scenario.Reply<RemediationPackDataResponse>("remediationPacks", request.PackId));

    public override Task<RemediationDeploymentsResponse> GetRemediationDeployments(RemediationDeploymentsRequest request, ServerCallContext context)
        => Task.FromResult(scenario.Reply<RemediationDeploymentsResponse>("remediationDeployments"));

    public override Task<Empty> ReceiveRemediationDeploymentResult(RemediationDeploymentResultData request, ServerCallContext context)
        => Task.FromResult(new Empty());
}
