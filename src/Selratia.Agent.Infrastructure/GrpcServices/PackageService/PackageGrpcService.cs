/*
 * Implements the package service over gRPC. Each method sends a request that carries only the
 * package id and passes the pending call to WrapRichError, which awaits it and maps the reply with
 * AutoMapper using the PackageGrpcServiceProfile maps. Server errors with rich details come back
 * as failed Results, while other RPC failures throw to the caller.
 */
using Ardalis.Result;
using AutoMapper;
using Selratia.Agent.Application.Common.Interfaces.PackageService;
using Selratia.Agent.Domain.Entities.Packages;
using System.Threading;
using System.Threading.Tasks;

namespace Selratia.Agent.Infrastructure.GrpcServices.PackageService;

public class PackageGrpcService : BaseGrpcService, IPackageService
{
    private readonly Api.v1.PackageService.PackageServiceClient _client;
    private readonly IMapper _mapper;

    public PackageGrpcService(
        Api.v1.PackageService.PackageServiceClient client,
        IMapper mapper)
    {
        _client = client;
        _mapper = mapper;
    }

    public async Task<Result<GetInstallationInfoResult>> GetInstallationInfo(int packageId, CancellationToken cancellationToken = default)
    {
        // The call is started here but not awaited, because WrapRichError has to await it so that
        // its RpcException can be caught and converted.
        var request = _client.GetInstallationInfoAsync(
            new Api.v1.GetInstallationInfoRequest { PackageId = packageId },
            cancellationToken: cancellationToken);

        return await WrapRichError(request, rpcResult => _mapper.Map<GetInstallationInfoResult>(rpcResult));
    }

    /// <summary>
    /// TUninstallCommand picks the platform command type; only Windows and Linux commands have
    /// mappings in PackageGrpcServiceProfile, so any other type fails when mapped.
    /// </summary>
    public async Task<Result<GetUninstallationInfoResult<TUninstallCommand>>> GetUninstallationInfo<TUninstallCommand>(int packageId, CancellationToken cancellationToken = default)
        where TUninstallCommand : UninstallCommand
    {
        var request = _client.GetUninstallationInfoAsync(
           new Api.v1.GetUninstallationInfoRequest { PackageId = packageId },
           cancellationToken: cancellationToken);

        // The target type is closed over TUninstallCommand, so AutoMapper uses the
        // string-to-command conversion registered for that command type.
        return await WrapRichError(request, rpcResult => _mapper.Map<GetUninstallationInfoResult<TUninstallCommand>>(rpcResult));
    }
}
