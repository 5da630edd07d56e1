/*
 * Checks how PackageGrpcService maps gRPC failures. An interceptor answers each unary call with a
 * chosen status, so no server is involved. A FailedPrecondition must come back as an Error result
 * with the status detail as its message, and an Internal status must surface as an RpcException.
 */
using Ardalis.Result;
using Grpc.Core;
using Grpc.Core.Interceptors;
using Grpc.Net.Client;
using Selratia.Agent.Infrastructure.GrpcServices.PackageService;

namespace Selratia.Agent.Tests.Infrastructure;

public class PackageGrpcServiceTests
{
    /// <summary>
    /// Answers every unary call with the given status, as a server that refuses it.
    /// </summary>
    private class Refusing(StatusCode code) : Interceptor
    {
        /// <summary>
        /// The continuation is never called, so no request leaves the process; the response task
        /// fails with an RpcException and the status delegate reports the same code.
        /// </summary>
        public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(TRequest request,
            ClientInterceptorContext<TRequest, TResponse> context, AsyncUnaryCallContinuation<TRequest, TResponse> continuation)
            => new(Task.FromException<TResponse>(new RpcException(new Status(code, "пакет недоступен"))),
                Task.FromResult(new Metadata()), () => new Status(code, "пакет недоступен"), () => new Metadata(), () => { });
    }

    private static PackageGrpcService Service(StatusCode code) => new(
        new Selratia.Agent.Api.v1.PackageService.PackageServiceClient(
            GrpcChannel.ForAddress("http://127.0.0.1:1").Intercept(new Refusing(code))), null!);

    [Fact]
    public async Task AFailedPreconditionIsAFailedResultAndAnInternalErrorIsThrown()
    {
        var refused = await Service(StatusCode.FailedPrecondition).GetInstallationInfo(5);
        Assert.Equal(ResultStatus.Error, refused.Status);
        Assert.Equal(["пакет недоступен"], refused.Errors);

        var error = await Assert.ThrowsAsync<RpcException>(() => Service(StatusCode.Internal).GetInstallationInfo(5));
        Assert.Equal(StatusCode.Internal, error.StatusCode);
    }
}
