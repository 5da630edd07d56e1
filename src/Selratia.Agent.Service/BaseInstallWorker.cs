/*
 * Base for hosted services that run the install process once at startup: a subclass supplies the
 * registration parameters and can react to success or failure through Complete and
 * HandleException. Resilience is switched on before Install runs. A cancellation caused by the
 * host stopping ends the method quietly. Any other exception is logged, handed to HandleException
 * and then stops the host.
 */
using Ardalis.GuardClauses;
using Selratia.Agent.Application.Common.Interfaces.AgentService;
using Selratia.Agent.Application.InstallProcess;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Selratia.Agent.Service
{
    /// <summary>
    /// Registers and configures the agent when the service starts, retrying while the server cannot
    /// be reached. A configuration that fails stops the service, so it starts over next time.
    /// </summary>
    public abstract class BaseInstallWorker : BackgroundService
    {
        protected readonly ILogger<BaseInstallWorker> _logger;
        protected readonly InstallProcess _installProcess;
        private readonly IHostApplicationLifetime _hostApplicationLifetime;

        protected BaseInstallWorker(
            ILogger<BaseInstallWorker> logger,
            InstallProcess installProcess,
            IHostApplicationLifetime hostApplicationLifetime)
        {
            _logger = Guard.Against.Null(logger, nameof(logger));
            _installProcess = Guard.Against.Null(installProcess, nameof(installProcess));
            _hostApplicationLifetime = Guard.Against.Null(hostApplicationLifetime, nameof(hostApplicationLifetime));
        }

        /// <summary>
        /// Called inside the try, so an exception while building the parameters is handled like a
        /// failed install.
        /// </summary>
        protected abstract RegisterParams GetRegisterParam();

        /// <summary>
        /// Runs only after Install returned; an exception here is also caught below and stops the
        /// host.
        /// </summary>
        protected virtual Task Complete() => Task.CompletedTask;

        protected virtual Task HandleException(Exception ex) => Task.CompletedTask;

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _installProcess.SetResilience(true);
            try
            {
                await _installProcess.Install(GetRegisterParam(), stoppingToken);
                _logger.LogInformation("Агент зарегистрирован и сконфигурирован.");
                await Complete();
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Не удалось зарегистрировать и сконфигурировать агента. Сервис будет остановлен.");
                // Runs before StopApplication; if it throws, StopApplication is skipped.
                await HandleException(ex);
                _hostApplicationLifetime.StopApplication();
            }
        }
    }
}
