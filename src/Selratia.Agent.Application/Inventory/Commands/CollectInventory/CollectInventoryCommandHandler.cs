/*
 * Collects this computer's inventory and uploads it. The script is cached as inventory.ps1 or
 * inventory.sh in an inventory folder under the cache directory, chosen by the platform type.
 * Inside the request's resilience pipeline, each attempt compares the cached file's write time
 * with the server's copy and downloads a newer script when there is one. It then runs the script
 * with PowerShell or bash and sends its standard output as scenario 1. A non-zero exit code
 * throws, which fails the attempt.
 */
using System.IO.Abstractions;
using Ardalis.GuardClauses;
using Selratia.Agent.Application.Common;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.Common.Interfaces.InventoryService;
using Selratia.Agent.Application.InstallerService;
using Selratia.Agent.Domain.Enums;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Selratia.Agent.Application.Inventory.Commands.CollectInventory;

/// <summary>
/// Keeps a local copy of the platform's inventory script, fetched again only when the server has a
/// newer one, runs it and sends what it prints.
/// </summary>
public class CollectInventoryCommandHandler : IRequestHandler<CollectInventoryCommand>
{
    /// <summary>
    /// The agent sends one inventory: the one its platform's script collects.
    /// </summary>
    private const int InventoryScenarioId = 1;

    private readonly ILogger<CollectInventoryCommandHandler> _logger;
    private readonly IInventoryService _inventoryService;
    private readonly ICommandService _commandService;
    private readonly IFileSystem _fileSystem;
    private readonly PlatformOptions _platformOptions;
    private readonly PackageInstallationOptions _options;

    public CollectInventoryCommandHandler(
        ILogger<CollectInventoryCommandHandler> logger,
        IInventoryService inventoryService,
        ICommandService commandService,
        IFileSystem fileSystem,
        IOptions<PlatformOptions> platformOptions,
        IOptions<PackageInstallationOptions> options)
    {
        _logger = Guard.Against.Null(logger);
        _inventoryService = Guard.Against.Null(inventoryService);
        _commandService = Guard.Against.Null(commandService);
        _fileSystem = Guard.Against.Null(fileSystem);
        _platformOptions = platformOptions.Value;
        _options = options.Value;
    }

    public async Task Handle(CollectInventoryCommand request, CancellationToken cancellationToken)
    {
        var windows = _platformOptions.Type == PlatformType.Windows;
        var scriptPath = _fileSystem.Path.Combine(_options.CacheDirectory, "inventory", windows ? "inventory.ps1" : "inventory.sh");

        await request.ResiliencePipeline.ExecuteAsync(async ct =>
        {
            // With no cached file, the earliest possible UTC time is sent, so the server compares
            // against a date older than any script.
            var modifiedDate = _fileSystem.File.Exists(scriptPath)
                ? _fileSystem.File.GetLastWriteTimeUtc(scriptPath)
                : DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);

            if (await _inventoryService.HasNewerInventoryScript(_platformOptions.Type, modifiedDate, ct))
            {
                _logger.LogInformation("Получение нового скрипта инвентаризации...");
                var script = await _inventoryService.GetInventoryScript(_platformOptions.Type, ct);
                // GetDirectoryName is not null here, because the path was built with a folder;
                // CreateDirectory does nothing when the folder already exists.
                _fileSystem.Directory.CreateDirectory(_fileSystem.Path.GetDirectoryName(scriptPath)!);
                await _fileSystem.File.WriteAllBytesAsync(scriptPath, script.Data, ct);
                // The file's write time is set to the server's modified date rather than the
                // download time, so the next check sends back the server's own date.
                _fileSystem.File.SetLastWriteTimeUtc(scriptPath, DateTime.SpecifyKind(script.ModifiedDate, DateTimeKind.Utc));
            }

            _logger.LogInformation("Сбор инвентарной информации...");
            var result = windows
                ? await _commandService.ExecuteAsync("powershell.exe", $"-NoProfile -ExecutionPolicy Bypass -File \"{scriptPath}\"", cancellationToken: ct)
                : await _commandService.ExecuteAsync("/bin/bash", scriptPath, cancellationToken: ct);
            // Standard error is put into the exception text, so the logged failure shows why the
            // script failed.
            if (result.ExitCode != 0)
            {
                throw new InvalidOperationException(
                    $"Скрипт инвентаризации завершился с кодом {result.ExitCode}. Детали: {result.StandardError}");
            }

            await _inventoryService.SendInventory(InventoryScenarioId, result.StandardOutput, ct);
            _logger.LogInformation("Инвентарная информация отправлена.");
        }, cancellationToken);
    }
}
