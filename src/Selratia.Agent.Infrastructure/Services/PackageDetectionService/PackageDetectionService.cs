/*
 * Base for platform package detection. The public Detect runs the platform's Process and maps its
 * boolean to Installed or NotInstalled, while each subclass implements Process for the detection
 * method types it supports.
 */
using Ardalis.GuardClauses;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Domain.Entities.Packages;
using Selratia.Agent.Domain.Enums;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Selratia.Agent.Infrastructure.Services.PackageDetectionService;

public abstract class PackageDetectionService : IPackageDetectionService
{
    private readonly ILogger<PackageDetectionService> _logger;

    public PackageDetectionService(ILogger<PackageDetectionService> logger)
    {
        // A null logger fails at construction, so Detect can log without a null check.
        _logger = Guard.Against.Null(logger, nameof(logger));
    }

    /// <summary>
    /// Any exception from Process, including an unsupported detection method, is logged and
    /// reported as Failed instead of propagating.
    /// </summary>
    public async Task<PackageDetectionStatus> Detect(DetectionMethod detectionMethod)
    {
        try
        {
            return await Process(detectionMethod) ? PackageDetectionStatus.Installed : PackageDetectionStatus.NotInstalled;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "При определении установленности пакета произошла ошибка.");
            return PackageDetectionStatus.Failed;
        }
    }

    /// <summary>
    /// Returns true when the package is present; subclasses reject unsupported method types by
    /// throwing.
    /// </summary>
    protected abstract Task<bool> Process(DetectionMethod detectionMethod);
}
