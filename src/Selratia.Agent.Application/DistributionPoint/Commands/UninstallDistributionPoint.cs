/*
 * Removes a distribution point on a non-Windows host. It fetches an uninstall script from the
 * SignalR hub, writes it under /opt/selratia/dp and runs it with bash through ICommandService.
 * Every outcome is returned as a CommandResult instead of thrown. Success means the script exited
 * with code zero, and any exception becomes exit code -1 with its message in StdErr. The steps run
 * in a fixed order: the directory is created before the write, and Started is stamped only once
 * the script is on disk.
 */
using Ardalis.GuardClauses;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.SignalR.Common.Models;
using MediatR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using System.IO.Abstractions;

namespace Selratia.Agent.Application.DistributionPoint.Commands;

/// <summary>
/// The caller supplies the hub connection; the handler only invokes a method on it.
/// </summary>
public record UninstallDistributionPointRequest(HubConnection HubConnection) : IRequest<CommandResult>;

public class UninstallDistributionPointHandler : IRequestHandler<UninstallDistributionPointRequest, CommandResult>
{
    private readonly ILogger _logger;
    private readonly IFileSystem _fileSystem;
    private readonly ICommandService _commandService;

    public UninstallDistributionPointHandler(ILogger<UninstallDistributionPointHandler> logger, IFileSystem fileSystem, ICommandService commandService)
    {
        _logger = Guard.Against.Null(logger);
        _fileSystem = Guard.Against.Null(fileSystem);
        _commandService = Guard.Against.Null(commandService);
    }

    public async Task<CommandResult> Handle(UninstallDistributionPointRequest request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Запуск удаления Точки Распространения...");

        var result = new CommandResult();

        try
        {
#pragma warning disable CA1416 // Проверка совместимости платформы
            // The exception thrown here is caught below, so on Windows the caller gets exit code
            // -1 and this message instead of an exception.
            if (OperatingSystem.IsWindows())
            {
                _logger.LogError("Точка Распространения не может быть установлена на Windows.");
                throw new NotSupportedException("Точка Распространения не может быть установлена на Windows.");
            }
#pragma warning restore CA1416 // Проверка совместимости платформы

            _logger.LogDebug("Получение скрипта удаления...");

            // The hub returns the script as raw bytes, which are written to disk unchanged.
            var scriptData = await request.HubConnection.InvokeAsync<byte[]>("GetUninstallScript", cancellationToken);
            var dpScript = "/opt/selratia/dp/uninstall.sh";

            // CreateDirectory does nothing if the directory already exists, and the write replaces
            // any script left from an earlier run.
            _fileSystem.Directory.CreateDirectory("/opt/selratia/dp");
            await _fileSystem.File.WriteAllBytesAsync(dpScript, scriptData, cancellationToken);

            // Started is set after the download and write, so their time is not counted; if an
            // earlier step fails, Started is never set.
            result.Started = DateTimeOffset.Now;

            _logger.LogInformation("Выполнение скрипта удаления...");

            // The script path is given to bash as an argument, so the file itself needs no execute
            // permission.
            var commandResult = await _commandService.ExecuteAsync("bash", $"{dpScript}", default, default, false, default, cancellationToken);
            result.Executed = commandResult.ExitTime;
            result.ExitCode = commandResult.ExitCode;
            result.StdErr = commandResult.StandardError;
            result.StdOut = commandResult.StandardOutput;
            // Success depends only on the exit code, so a script that writes to StdErr but exits
            // with 0 still counts as successful.
            result.Success = commandResult.ExitCode == 0;

            return result;
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "При удалении Точки Распространения произошла ошибка.");
            result.Executed = DateTimeOffset.Now;
            // For example, a "Timeout" message with no inner exception gives "Timeout. ". With an
            // inner exception, its full ToString text follows "Детали ошибки: ".
            result.StdErr = exception.Message + ". " + (exception.InnerException is null ? string.Empty : $"Детали ошибки: {exception.InnerException}");
            // -1 marks a failure inside the handler, such as the hub call, file write or Windows
            // check, rather than a code returned by the script.
            result.ExitCode = -1;
            return result;
        }
    }
}
