/*
 * Event queued when a package's DetectionMethod changes; Item is that same package instance, not a
 * copy.
 */
using Selratia.Agent.Domain.Common;
using Selratia.Agent.Domain.Entities;

namespace Selratia.Agent.Domain.Events
{
    public class PackageDetectionMethodChangedEvent : BaseEvent
    {
        public PackageDetectionMethodChangedEvent(Package item)
        {
            Item = item;
        }

        public Package Item { get; }
    }
}
