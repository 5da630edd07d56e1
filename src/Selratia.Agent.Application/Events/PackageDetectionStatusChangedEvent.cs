/*
 * Notification carrying the package whose detection status changed. Its handler reads the
 * package's Id, Type and DetectionStatus.
 */
using Selratia.Agent.Domain.Common;
using Selratia.Agent.Domain.Entities;

namespace Selratia.Agent.Application.Events;

public class PackageDetectionStatusChangedEvent : BaseEvent
{
    public PackageDetectionStatusChangedEvent(Domain.Entities.Package item)
    {
        Item = item;
    }

    public Domain.Entities.Package Item { get; }
}
