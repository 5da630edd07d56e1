/*
 * Installs a distribution point on a non-Windows host and reports the outcome as a CommandResult.
 * The handler downloads the archive only if it is not already on disk, fetches three scripts
 * through the request's hub connection, and writes them into a fixed folder. It then runs the
 * install script with bash, passing the request's port, secret, id and API address, and copies the
 * process outcome into the result. Any exception, including the refusal on Windows and
 * cancellation, is caught and returned as a result with exit code -1 instead of propagating.
 */
using Selratia.Agent.Application.Common.Interfaces;
using MediatR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using Selratia.SignalR.Common.Models;
using Ardalis.GuardClauses;
using System.IO.Abstractions;
using Selratia.Agent.Application.Common;
using CommandResult = Selratia.SignalR.Common.Models.CommandResult;

namespace Selratia.Agent.Application.DistributionPoint.Commands;

/// <summary>
/// The hub connection must already be connected, because the scripts are fetched through it. The
/// other values are passed to the install script as positional arguments.
/// </summary>
public record InstallDistributionPointRequest : IRequest<CommandResult>
{
    public HubConnection HubConnection { get; init; }
    public int DistributionPointId { get; init; }
    public ushort Port { get; init; }
    public string Secret { get; init; }
    public string ApiAddress { get; init; }
    public string ArchiveAddress { get; init; }
}

public class InstallDistributionPointHandler : IRequestHandler<InstallDistributionPointRequest, CommandResult>
{
    private readonly ILogger _logger;
    private readonly IFileSystem _fileSystem;
    private readonly ICommandService _commandService;
    private readonly IDownloader _downloader;

    public InstallDistributionPointHandler(
        ILogger<InstallDistributionPointHandler> logger,
        IFileSystem fileSystem,
        ICommandService commandService,
        IDownloader downloader)
    {
        _logger = Guard.Against.Null(logger);
        _fileSystem = Guard.Against.Null(fileSystem);
        _commandService = Guard.Against.Null(commandService);
        _downloader = Guard.Against.Null(downloader);
    }

    public async Task<CommandResult> Handle(InstallDistributionPointRequest request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Запуск установки Точки Распространения...");

        // Подготовим ответ-заглушку
        var commandResult = new CommandResult();
        // Everything below ends in the catch block on failure, so callers always receive a
        // CommandResult. On that path Success keeps its default value.
        try
        {
            // Проверим операционную систему
            if (OperatingSystem.IsWindows())
            {
                _logger.LogError("Точка Распространения не может быть установлена на Windows.");
                throw new NotSupportedException($"Точка Распространения не может быть установлена на Windows.");
            }

            // The archive on disk acts as a marker: the download is skipped when it exists, and
            // the file is deleted only after a successful install, so a failed install keeps it
            // for the next run.
            var archive = "/opt/selratia/dp/dp.tar.gz";

            // Попробуем закачать и распоковать архив с файлами для точки распространения, если его нет.
            if (!_fileSystem.File.Exists(archive))
            {
                _logger.LogInformation("Запуск закачки файлов для Точки Распространения...");

                // Started is set again just before the script runs, so when the method gets that
                // far the returned value reflects that later moment.
                commandResult.Started = DateTimeOffset.Now;


                // Passes a retry policy of at most two attempts with a ten-second delay.
                await _downloader.Download(request.ArchiveAddress,
                                           archive,
                                           new RetryPolicy { MaxAttempts = 2, Delay = TimeSpan.FromSeconds(10) },
                                           cancellationToken);
            }

            // Скачаем скрипт установки с точки распространения
            _logger.LogInformation("Получение скрипта установки...");
            // The three scripts are fetched one after another, each awaited. A failure in any of
            // them aborts before any file is written.
            var scriptInstallData = await request.HubConnection.InvokeAsync<byte[]>("GetInstallScript", cancellationToken);
            // Скачаем скрипт монтирования с точки распространения
            _logger.LogInformation("Получение скрипта монтирования...");
            var scriptMountData = await request.HubConnection.InvokeAsync<byte[]>("GetMountScript", cancellationToken);
            // Скачаем скрипт удаления с точки распространения
            _logger.LogDebug("Получение скрипта удаления...");
            var scriptUninstallData = await request.HubConnection.InvokeAsync<byte[]>("GetUninstallScript", cancellationToken);

            // сохраним скрипты в рабочую папку
            var scriptUninstallFile = @"/opt/selratia/dp/uninstall.sh";
            var scriptInstallFile = @"/opt/selratia/dp/install.sh";
            var scriptMountFile = @"/opt/selratia/dp/automount.sh";
            // Создадим папку, если она не существует
            _fileSystem.Directory.CreateDirectory(@"/opt/selratia/dp");
            // Each write replaces any script left by an earlier run.
            await _fileSystem.File.WriteAllBytesAsync(scriptInstallFile, scriptInstallData, cancellationToken);
            await _fileSystem.File.WriteAllBytesAsync(scriptUninstallFile, scriptUninstallData, cancellationToken);
            await _fileSystem.File.WriteAllBytesAsync(scriptMountFile, scriptMountData, cancellationToken);

            commandResult.Started = DateTimeOffset.Now;
            // Выполним скрипт
            _logger.LogInformation("Выполнение скрипта установки...");
            // Arguments are joined by single spaces in the order port, secret, id, API address.
            // For example, port 8080 and id 5 produce "/opt/selratia/dp/install.sh 8080 <secret> 5
            // <api>".
            var result = await _commandService.ExecuteAsync(
                targetFilePath: "bash",
                arguments: $"{scriptInstallFile} {request.Port} {request.Secret} {request.DistributionPointId} {request.ApiAddress}",
                cancellationToken: cancellationToken);

            commandResult.Executed = result.ExitTime;
            commandResult.ExitCode = result.ExitCode;
            commandResult.StdErr = result.StandardError;
            commandResult.StdOut = result.StandardOutput;
            // Success depends only on a zero exit code. Output and error text are copied either
            // way.
            commandResult.Success = result.ExitCode == 0;

            // если все ок - удаляем временный архив
            if (commandResult.Success)
            {
                _fileSystem.File.Delete(archive);
            }
            
            return commandResult;

        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "При установке Точки распространения произошла ошибка.");
            commandResult.Executed = DateTimeOffset.Now;
            // A message "Timeout" with no inner exception gives "Timeout. ". When there is an
            // inner exception, its full text is appended after the label.
            commandResult.StdErr = ex.Message + ". " + ((ex.InnerException == null) ? string.Empty : $"Детали ошибки: {ex.InnerException}");
            // -1 marks a failure raised inside this handler rather than a script result.
            commandResult.ExitCode = -1;
            return commandResult;
        }
    }
}
