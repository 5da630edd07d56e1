/*
 * Base for every package kind: subclasses fix Type in their constructors and supply DisplayName,
 * while a changed DetectionMethod queues a PackageDetectionMethodChangedEvent on the entity.
 */
using Selratia.Agent.Domain.Common;
using Selratia.Agent.Domain.Enums;
using Selratia.Agent.Domain.Events;

namespace Selratia.Agent.Domain.Entities
{
    public abstract class Package : BaseEntity
    {
        public int Id { get; set; }


        public PackageType Type { get; protected set; }

        public string Name { get; set; }
        
        public abstract string DisplayName { get; }

        public string Commentary { get; set; }

        private string _detectionMethod;
        public string DetectionMethod
        {
            get => _detectionMethod;
            set
            {
                // Ordinal string equality: assigning the same text again queues nothing, while
                // going from null to text or text to null queues one event.
                if (_detectionMethod == value)
                    return;

                _detectionMethod = value;

                AddDomainEvent(new PackageDetectionMethodChangedEvent(this));
            }
        }

        public PackageDetectionStatus? DetectionStatus { get; set; }


        public ICollection<Deployment> Deployments { get; set; }

        protected Package()
        {
        }
    }
}
