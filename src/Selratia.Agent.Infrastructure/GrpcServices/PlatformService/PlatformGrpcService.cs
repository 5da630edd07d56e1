/*
 * Fetches platform-specific package command lines over gRPC. The domain platform type is converted
 * to its DTO, the call is awaited directly, and the install, uninstall and cache-update strings
 * are copied into a GetCommandsResult.
 */
using Ardalis.GuardClauses;
using Selratia.Agent.Api.v1;
using Selratia.Agent.Application.Common.Interfaces.PlatformService;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;
using PlatformType = Selratia.Agent.Domain.Enums.PlatformType;

namespace Selratia.Agent.Infrastructure.GrpcServices.PlatformService;

public class PlatformGrpcService : BaseGrpcService, IPlatformService
{
    private readonly ILogger<PlatformGrpcService> _logger;
    private readonly Api.v1.PlatformService.PlatformServiceClient _client;

    public PlatformGrpcService(
        ILogger<PlatformGrpcService> logger,
        Api.v1.PlatformService.PlatformServiceClient client)
    {
        // Null dependencies fail at construction with an ArgumentNullException.
        _logger = Guard.Against.Null(logger, nameof(logger));
        _client = Guard.Against.Null(client, nameof(client));
    }

    public async Task<GetCommandsResult> GetCommands(PlatformType platformType, CancellationToken cancellationToken = default)
    {
        // This call is not routed through WrapRichError, so any RpcException reaches the caller
        // unconverted.
        var res = await _client.GetCommandsAsync(new GetCommandsRequest { PlatformType = platformType.ToDto() }, cancellationToken: cancellationToken);

        return new GetCommandsResult(res.InstallCommand, res.UninstallCommand, res.CacheUpdateCommand);
    }
}
