/*
 * Turns gRPC failures into Ardalis Result values. HasRichError tests a status code against the
 * listed codes. ToResult maps NotFound, FailedPrecondition and InvalidArgument to not-found, error
 * or invalid results, built from the status detail, a CorrelationId trailer or BadRequest field
 * violations.
 */
using Ardalis.Result;
using Grpc.Core;
using Google.Rpc;

namespace Selratia.Agent.Infrastructure.GrpcServices.Helpers;

public static class RpcExceptionExtensions
{
    public static readonly StatusCode[] StatusCodes =
    {
        StatusCode.OK,
        StatusCode.NotFound,
        StatusCode.InvalidArgument,
        StatusCode.FailedPrecondition
    };

    public static bool HasRichError(this RpcException ex) => StatusCodes.Contains(ex.StatusCode);

    public static Result ToResult(this RpcException ex)
    {
        switch (ex.StatusCode)
        {
            case StatusCode.NotFound:
                return Result.NotFound(ex.Status.Detail);
            case StatusCode.FailedPrecondition:
                // When the server sent a CorrelationId trailer, the ErrorList carries it next to
                // the single detail message.
                var correlationId = ex.Trailers.GetValue("CorrelationId");
                return correlationId is not null
                    ? Result.Error(new ErrorList(Enumerable.Repeat(ex.Status.Detail, 1), correlationId))
                    : Result.Error(ex.Status.Detail);
            case StatusCode.InvalidArgument:
                // Each BadRequest field violation becomes one ValidationError. Without that
                // detail, the status text becomes a plain error.
                var badRequest = ex.GetRpcStatus()?.GetDetail<BadRequest>();

                return badRequest is null
                    ? Result.Error(ex.Status.Detail)
                    : Result.Invalid(badRequest.FieldViolations.Select(fv => new ValidationError
                    {
                        Identifier = fv.Field,
                        ErrorMessage = fv.Description
                    }).ToList());
            default:
                throw new NotSupportedException($"StatusCode {ex.StatusCode} conversion is not supported.");
        }
    }
}
