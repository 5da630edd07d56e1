/*
 * Wraps each request sent through MediatR in a logging scope holding the request type's name and a
 * fresh GUID. It logs the start and the elapsed time at debug level, or logs the failure with the
 * elapsed time at error level and rethrows. AddPipelineLogging registers the behavior as an open
 * generic, so MediatR closes it over each request and response type.
 */
using System.Diagnostics;
using MediatR;
using Microsoft.Extensions.Logging;

namespace MediatR
{
    public class LogExecutionBehavior<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
    {
        private readonly ILogger<TRequest> _logger;

        public LogExecutionBehavior(ILogger<TRequest> logger)
        {
            _logger = logger;
        }

        public async Task<TResponse> Handle(
            TRequest request,
            RequestHandlerDelegate<TResponse> next,
            CancellationToken cancellationToken
        )
        {
            var traceId = Guid.NewGuid();
            var timer = new Stopwatch();
            // The GUID only ties together this call's log lines; it is never passed to the
            // handler.
            using var _ = _logger.BeginScope("{MediatrRequestName} {TraceId}", typeof(TRequest).Name, traceId);

            try
            {
                _logger.LogDebug("MediatR handler starting...");
                timer.Start();
                var result = await next();
                timer.Stop();
                // TotalMilliseconds is a double, so fractional values such as 12.34 are logged.
                _logger.LogDebug("MediatR handler finished in {ElapsedMilliseconds}ms", timer.Elapsed.TotalMilliseconds);
                return result;
            }
            catch (Exception e)
            {
                timer.Stop();
                _logger.LogError(e, "MediatR handler failed in {ElapsedMilliseconds}ms", timer.Elapsed.TotalMilliseconds);
                // A bare throw keeps the original stack trace, so callers get the handler's
                // exception unchanged after it is logged.
                throw;
            }
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class MediatRServiceConfigurationExtensions
    {
        public static MediatRServiceConfiguration AddPipelineLogging(this MediatRServiceConfiguration services)
        {
            // Transient gives a new behavior instance for each resolution.
            services.AddOpenBehavior(typeof(LogExecutionBehavior<,>), ServiceLifetime.Transient);
            return services;
        }
    }
}
