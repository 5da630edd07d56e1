/*
 * Recomputes a package's detection status when its detection method changes. The status is cleared
 * when no method is set; otherwise a detection method is built from the stored definition and run
 * by the detection service.
 */
using Ardalis.GuardClauses;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Domain.Entities.Packages;
using Selratia.Agent.Domain.Enums;
using Selratia.Agent.Domain.Events;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Selratia.Agent.Application.Package.EventHandlers;

public class PackageDetectionMethodChangedEventHandler : INotificationHandler<PackageDetectionMethodChangedEvent>
{
    private readonly ILogger<PackageDetectionMethodChangedEventHandler> _logger;
    private readonly IPackageDetectionService _packageDetectionService;

    public PackageDetectionMethodChangedEventHandler(ILogger<PackageDetectionMethodChangedEventHandler> logger,
        IPackageDetectionService packageDetectionService)
    {
        // Guard.Against.Null throws ArgumentNullException, so a missing dependency fails at
        // construction instead of inside Handle.
        _logger = Guard.Against.Null(logger);
        _packageDetectionService = Guard.Against.Null(packageDetectionService);
    }

    public async Task Handle(PackageDetectionMethodChangedEvent notification, CancellationToken cancellationToken)
    {
        if (notification.Item.DetectionMethod == null)
        {
            notification.Item.DetectionStatus = null;
            return;
        }

        // The assignment happens only after Detect completes, so if DetectionMethodFactory.Create
        // or Detect throws, the item keeps its previous status.
        notification.Item.DetectionStatus =
            await _packageDetectionService.Detect(
                DetectionMethodFactory.Create(notification.Item.DetectionMethod));
    }
}
