/*
 * Wraps each client-side unary gRPC call so that a failing RpcException is logged with its
 * CorrelationId trailer and then translated. Unavailable becomes CommunicationException and
 * Cancelled becomes OperationCanceledException. Unauthenticated first sets the registration status
 * to NotFound and deletes the agent through MediatR, then throws UnauthorizedAccessException. Any
 * other status is rethrown unchanged. Headers, status, trailers and disposal come straight from
 * the original call; only the response task is replaced.
 */
using Ardalis.GuardClauses;
using Selratia.Agent.Application.Agent.Commands.DeleteAgent;
using Selratia.Agent.Application.Agent.Commands.UpdateRegistrationStatus;
using Selratia.Agent.Application.Common.Exceptions;
using Selratia.Agent.Domain.Enums;
using Grpc.Core;
using Grpc.Core.Interceptors;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Selratia.Agent.Infrastructure.GrpcServices.Interceptors
{
    public class ExceptionInterceptor : Interceptor
    {
        private readonly ILogger<ExceptionInterceptor> _logger;
        /// <summary>
        /// A scope is created for each Unauthenticated failure so that the MediatR sender can be
        /// resolved from this interceptor.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;

        public ExceptionInterceptor(
            ILogger<ExceptionInterceptor> logger,
            IServiceScopeFactory serviceScopeFactory)
        {
            _logger = Guard.Against.Null(logger, nameof(logger));
            _serviceScopeFactory = Guard.Against.Null(serviceScopeFactory, nameof(serviceScopeFactory));
        }

        public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(
            TRequest request,
            ClientInterceptorContext<TRequest, TResponse> context,
            AsyncUnaryCallContinuation<TRequest, TResponse> continuation)
        {
            // The call starts at once and only its ResponseAsync is wrapped, so translated
            // exceptions surface where the response is awaited.
            var call = continuation(request, context);
            return new AsyncUnaryCall<TResponse>(
                HandleResponse(call.ResponseAsync), 
                call.ResponseHeadersAsync,
                call.GetStatus,
                call.GetTrailers,
                call.Dispose);
        }

        private async Task<TResponse> HandleResponse<TResponse>(Task<TResponse> inner)
        {
            try
            {
                return await inner;
            }
            catch (RpcException ex)
            {
                var correlationId = ex.Trailers.GetValue("CorrelationId");
                _logger.LogError(ex, "При выполнении gRPC запроса произошла ошибка. CorrelationId: {CorrelationId}.",
                    correlationId);

                if (ex.StatusCode == StatusCode.Unavailable)
                {
                    throw new CommunicationException(ex);
                }

                if (ex.StatusCode == StatusCode.Cancelled)
                {
                    throw new OperationCanceledException("gRPC запрос отменен.", ex);
                }

                if (ex.StatusCode == StatusCode.Unauthenticated)
                {
                    using var scope = _serviceScopeFactory.CreateScope();
                    var mediator = scope.ServiceProvider.GetRequiredService<ISender>();
                    // The status is set to NotFound before the agent is deleted.
                    // UnauthorizedAccessException is thrown only after both commands finish; if
                    // either command throws, its exception propagates instead.
                    await mediator.Send(new UpdateRegistrationStatusCommand
                    {
                        Status = RegistrationStatus.NotFound
                    });
                        
                    await mediator.Send(new DeleteAgentCommand());
                    throw new UnauthorizedAccessException(ex.Status.Detail);
                }

                // Any code not handled above, such as NotFound or InvalidArgument, is rethrown
                // unchanged with its original stack trace.
                throw;
            }
        }
    }
}
