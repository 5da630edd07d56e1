using Selratia.Agent.Domain.Common;
using Selratia.Agent.Domain.Entities;

namespace Selratia.Agent.Application.Events;

public class PackageDetectionStatusChangedEvent : BaseEvent
{
    public PackageDetectionStatusChangedEvent(Package item)
    {
        Item = item;
    }

    public Package Item { get; }
}
