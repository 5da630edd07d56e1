/*
 * Adapts the application's agent-service interface to a generated gRPC client. Each method builds
 * a request message from domain values, awaits one call, and turns the reply into a domain type.
 * It does this by hand, through AutoMapper, or, for the source list, through the base class's
 * WrapRichError. Registration chooses one of three RPCs by the runtime type of its parameters and
 * stamps the request with the configured platform type and architecture. The injected client,
 * options snapshot and mapper are the only state shared between calls.
 */
using Ardalis.GuardClauses;
using AutoMapper;
using Selratia.Agent.Api.v1;
using Selratia.Agent.Application.Common;
using Selratia.Agent.Application.Common.Interfaces.AgentService;
using Selratia.Agent.Domain.Enums;
using Google.Protobuf.WellKnownTypes;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ConfigurationStatus = Selratia.Agent.Domain.Enums.ConfigurationStatus;

namespace Selratia.Agent.Infrastructure.GrpcServices.AgentService;

public class AgentGrpcService : BaseGrpcService, IAgentService
{
    private readonly ILogger<AgentGrpcService> _logger;
    private readonly Api.v1.AgentService.AgentServiceClient _client;
    /// <summary>
    /// Platform type and architecture from configuration, sent with every registration request.
    /// </summary>
    private readonly PlatformOptions _platformOptions;
    private readonly IMapper _mapper;

    public AgentGrpcService(
        ILogger<AgentGrpcService> logger,
        Api.v1.AgentService.AgentServiceClient client,
        IOptions<PlatformOptions> platformOptions,
        IMapper mapper)
    {
        _logger = Ardalis.GuardClauses.Guard.Against.Null(logger);
        _client = Ardalis.GuardClauses.Guard.Against.Null(client);
        // Options are read once here, so every later registration uses the values bound at
        // construction.
        _platformOptions = platformOptions.Value;
        _mapper = Ardalis.GuardClauses.Guard.Against.Null(mapper);
    }

    public async Task<RegisterReply> Register(RegisterParams registerParams, CancellationToken cancellationToken = default)
    {
        Api.v1.RegisterResponse result;

        _logger.LogInformation("Регистрация агента с параметрами: {@RegisterParams}.", registerParams);
        // Arm order matters: RegisterParams p matches any non-null instance, including both
        // derived types, so it must stay last or the deployment-specific RPCs would never be
        // chosen. A null argument matches no arm, and the switch expression throws.
        result = registerParams switch
        {
            RegisterAgentDeploymentParams p => await _client.RegisterAgentDeploymentAsync(
                new()
                {
                    PlatformType = _platformOptions.Type.ToDto(),
                    Architecture = _platformOptions.Architecture.ToDto(),
                    Name = p.Name,
                    Fqdn = p.Fqdn,
                    MacAddress = p.MacAddress,

                    AgentDeploymentId = p.AgentDeploymentId,
                    ComputerId = p.ComputerId,
                },
                cancellationToken: cancellationToken),

            RegisterOsDeploymentParams p => await _client.RegisterOsDeploymentAsync(
                new()
                {
                    PlatformType = _platformOptions.Type.ToDto(),
                    Architecture = _platformOptions.Architecture.ToDto(),
                    Name = p.Name,
                    Fqdn = p.Fqdn,
                    MacAddress = p.MacAddress,

                    OsDeploymentId = p.OsDeploymentId,
                    ComputerId = p.ComputerId,
                },
                cancellationToken: cancellationToken),

            RegisterParams p => await _client.RegisterAsync(
                new()
                {
                    PlatformType = _platformOptions.Type.ToDto(),
                    Architecture = _platformOptions.Architecture.ToDto(),
                    Name = p.Name,
                    Fqdn = p.Fqdn,
                    MacAddress = p.MacAddress
                },
                cancellationToken: cancellationToken),
        };
        // Only AgentId and Accepted are logged; the Secret from the same reply is left out of the
        // log.
        _logger.LogInformation("Результат регистрации агента: {@RegisterResult}.", new { result.AgentId, result.Accepted});

        // Positional order is agent id, secret, accepted flag.
        return new(result.AgentId, result.Secret, result.Accepted);
    }

    /// <summary>
    /// Sends only name, FQDN and MAC address, even when a derived parameters object with deployment
    /// and computer ids is passed. It returns just the Accepted flag.
    /// </summary>
    public async Task<bool> Reregister(RegisterParams registerParams, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Запрос результата регистрации агента с параметрами: {@RegisterParams}.", registerParams);
        var result = await _client.ReregisterAsync(
            new()
            {
                Name = registerParams.Name,
                Fqdn = registerParams.Fqdn,
                MacAddress = registerParams.MacAddress
            },
            cancellationToken: cancellationToken);
        // Unlike Register, this logs the whole reply object.
        _logger.LogInformation("Результат запроса результата регистрации агента: {@ReregisterResult}.", result);

        return result.Accepted;
    }

    /// <summary>
    /// InvokedOn becomes a protobuf Timestamp and Status its wire enum via ToDto. The reply is
    /// awaited but discarded.
    /// </summary>
    public async Task SendAgentDeploymentResult(AgentDeploymentResult agentDeploymentResult, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Отправка результата развертывания агента: {@AgentDeploymentResult}.", agentDeploymentResult);
        await _client.HandleAgentDeploymentResultAsync(
            new()
            {
                AgentDeploymentId = agentDeploymentResult.AgentDeploymentId,
                InvokedOn = agentDeploymentResult.InvokedOn.ToTimestamp(),
                Status = agentDeploymentResult.Status.ToDto(),
                StatusDesc = agentDeploymentResult.StatusDesc
            },
            cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Passes the status through ToDto and the description unchanged, with no logging.
    /// </summary>
    public async Task UpdateConfigurationStatus(
        ConfigurationStatus configurationStatus, 
        string configurationDesc, 
        CancellationToken cancellationToken = default)
    {
        await _client.UpdateConfigurationStatusAsync(
            new()
            {
                ConfigurationStatus = configurationStatus.ToDto(),
                ConfigurationDesc = configurationDesc
            },
            cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Sends an empty request and returns only the Url field of the reply.
    /// </summary>
    public async Task<string> GetDpBaseUrl(CancellationToken cancellationToken = default)
    {
        var result = await _client.GetDpBaseUrlAsync(
            new Empty(),
            cancellationToken: cancellationToken);

        return result.Url;
    }

    /// <summary>
    /// Unlike the other getters, this passes the unawaited call and a projection of Body and Path
    /// into SourceList to WrapRichError. The caller receives an Ardalis Result rather than a bare
    /// SourceList.
    /// </summary>
    public async Task<Ardalis.Result.Result<SourceList>> GetSourceList(CancellationToken cancellationToken = default)
        => await WrapRichError(_client.GetSourceListAsync(
            new Empty(),
            cancellationToken: cancellationToken),
            sl => new SourceList(sl.Body, sl.Path));

    public async Task<GpgKey> GetGpgKey(CancellationToken cancellationToken = default)
    {
        var result = await _client.GetGpgKeyAsync(
            new Empty(),
            cancellationToken: cancellationToken);

        // Converted with the GetGpgKeyResponse map registered in AgentGrpcServiceProfile.
        return _mapper.Map<GpgKey>(result);
    }

    public async Task<RemoteControlConfig> GetRemoteControlConfig(CancellationToken cancellationToken = default)
    {
        var result = await _client.GetRemoteControlConfigAsync(
            new Empty(),
            cancellationToken: cancellationToken);

        // Converted with the GetRemoteControlConfigResponse map registered in
        // AgentGrpcServiceProfile.
        return _mapper.Map<RemoteControlConfig>(result);
    }
}
