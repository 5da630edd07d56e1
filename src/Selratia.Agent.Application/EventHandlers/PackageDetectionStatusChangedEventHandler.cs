/*
 * Relays a package's detection-status change to the client service as a message built from the
 * package's id, type and detection status.
 */
using Ardalis.GuardClauses;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.Events;
using Selratia.Agent.Domain.Contracts.ClientCommunication;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Selratia.Agent.Application.EventHandlers;

public class PackageDetectionStatusChangedEventHandler : INotificationHandler<PackageDetectionStatusChangedEvent>
{
    private readonly ILogger<PackageDetectionStatusChangedEventHandler> _logger;
    private readonly IClientService _clientService;

    public PackageDetectionStatusChangedEventHandler(ILogger<PackageDetectionStatusChangedEventHandler> logger, IClientService clientService)
    {
        _logger = Guard.Against.Null(logger);
        _clientService = Guard.Against.Null(clientService);
    }

    public async Task Handle(PackageDetectionStatusChangedEvent notification, CancellationToken cancellationToken)
    {
        // The event's Item is dereferenced directly, so a notification with a null package throws
        // here. Handle does no other work.
        _clientService.SendPackageDetectionStatusChangeMessage(new PackageDetectionStatusChangeMessage(notification.Item.Id, notification.Item.Type, notification.Item.DetectionStatus));
    }
}
