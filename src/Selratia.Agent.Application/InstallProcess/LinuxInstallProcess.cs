/*
 * Extends the base installer on Linux with two steps that run before inventory: first the GPG key
 * is fetched, written to disk and installed by a sudo script within a timeout, then the
 * remote-control settings are written as shell exports in a profile.d script. Both steps read from
 * the server through the inherited ResiliencePipeline, and all file writes go through IFileSystem.
 */
using Ardalis.GuardClauses;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.Common.Interfaces.AgentService;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Quartz;
using System.IO.Abstractions;

namespace Selratia.Agent.Application.InstallProcess
{
    public class LinuxInstallProcess : InstallProcess
    {
        protected readonly GpgOptions _gpgOptions;
        protected readonly IFileSystem _fileSystem;
        protected readonly ICommandService _commandService;

        public LinuxInstallProcess(
            ILogger<InstallProcess> logger,
            IRegistration registration,
            IOptions<InstallationOptions> options,
            IAgentService agentService,
            ISender mediator,
            ISchedulerFactory schedulerFactory,
            IServiceScopeFactory serviceScopeFactory,
            IOptions<GpgOptions> gpgOptions,
            IFileSystem fileSystem,
            ICommandService commandService)
            : base(logger, registration, options, agentService, mediator, schedulerFactory, serviceScopeFactory)
        {
            _gpgOptions = gpgOptions.Value;
            _fileSystem = Guard.Against.Null(fileSystem);
            _commandService = Guard.Against.Null(commandService);

            ConfigureSteps.AddFirst((ConfigureMesh, "Конфигурация удаленного управления"));
            // Added last with AddFirst, so the final order is InstallGpgKey, ConfigureMesh, then
            // Inventory.
            ConfigureSteps.AddFirst((InstallGpgKey, "Установка GPG ключа"));
        }

        private async Task InstallGpgKey(CancellationToken cancellationToken)
        {
            GpgKey gpg = await ResiliencePipeline.ExecuteAsync(async ct =>
                await _agentService.GetGpgKey(ct), cancellationToken);
            string path = "/opt/selratia/gpg";
            // Creating the directory does nothing if it already exists, and both files below are
            // overwritten on each run.
            _fileSystem.Directory.CreateDirectory(path);
            await _fileSystem.File.WriteAllTextAsync(System.IO.Path.Combine(path, "selratia.key"), gpg.PublicKey, cancellationToken);
            await _fileSystem.File.WriteAllLinesAsync(System.IO.Path.Combine(path, "properties"),
            [
                $"email={gpg.Email}",
                $"fingerprint={gpg.Fingerprint}",
                $"name={gpg.Name}"
            ], cancellationToken);
            // The linked token is cancelled when either the caller cancels or
            // InstallCommandTimeout elapses, which limits only the script run and not the download
            // or file writes above it.
            using var cts = new CancellationTokenSource(_gpgOptions.InstallCommandTimeout);
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, cts.Token);
            await _commandService.ExecuteAsync("/bin/bash", "/opt/selratia/scripts/install_gpg.sh", runAsSudo: true, cancellationToken: linkedCts.Token);
        }

        private async Task ConfigureMesh(CancellationToken cancellationToken)
        {
            RemoteControlConfig config = await ResiliencePipeline.ExecuteAsync(async ct =>
                await _agentService.GetRemoteControlConfig(ct), cancellationToken);

            // Each value is put inside single quotes after escaping, so the shell takes the URL
            // and id literally when the file is sourced.
            await _fileSystem.File.WriteAllLinesAsync("/etc/profile.d/selratiarc.sh",
            [
                $"export SELRATIARC_URL='{EscapeSingleQuoted(config.Url)}'",
                $"export SELRATIARC_DEVICE_ID='{EscapeSingleQuoted(config.DeviceGroupId)}'"
            ], cancellationToken);
            // The chmod runs through sudo, while the file write above uses the agent's own
            // permissions.
            await _commandService.ExecuteAsync("chmod", "a+x /etc/profile.d/selratiarc.sh", runAsSudo: true, cancellationToken: cancellationToken);
        }

        private static string EscapeSingleQuoted(object? value)
        {
            // Each quote becomes close-quote, escaped quote, reopen; for example, it's becomes
            // it'\''s, which inside the outer quotes reads back as it's. A null value gives an
            // empty string.
            return (value?.ToString() ?? string.Empty).Replace("'", "'\\''");
        }
    }
}
