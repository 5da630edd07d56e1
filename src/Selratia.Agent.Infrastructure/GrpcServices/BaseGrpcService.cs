/*
 * Awaits a unary gRPC call and maps its reply. When HasRichError reports rich error details on an
 * RpcException, ToResult turns it into a failed Result; any other exception propagates.
 */
using Ardalis.Result;
using Selratia.Agent.Infrastructure.GrpcServices.Helpers;
using Grpc.Core;
using System;
using System.Threading.Tasks;

namespace Selratia.Agent.Infrastructure.GrpcServices;

public abstract class BaseGrpcService
{
    protected static async Task<Result<TReply>> WrapRichError<TReply, TResponse>(
        AsyncUnaryCall<TResponse> rpc,
        Func<TResponse, TReply> mapper)
    {
        try
        {
            return mapper(await rpc);
        }
        catch (RpcException richException) when (richException.HasRichError())
        {
            return richException.ToResult();
        }
    }
}
