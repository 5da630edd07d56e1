/*
 * Lets an entity collect domain events in a private list; callers add, remove or clear them and
 * read them only through a read-only view.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Selratia.Agent.Domain.Common
{
    public abstract class BaseEntity
    {
        private readonly List<BaseEvent> _domainEvents = new();

        /// <summary>
        /// NotMapped keeps the event list out of database mapping.
        /// </summary>
        [NotMapped] 
        public IReadOnlyCollection<BaseEvent> DomainEvents => _domainEvents.AsReadOnly();

        public void AddDomainEvent(BaseEvent domainEvent)
        {
            _domainEvents.Add(domainEvent);
        }

        /// <summary>
        /// Removes only the first equal entry, so an event added twice stays once.
        /// </summary>
        public void RemoveDomainEvent(BaseEvent domainEvent)
        {
            _domainEvents.Remove(domainEvent);
        }

        public void ClearDomainEvents()
        {
            _domainEvents.Clear();
        }
    }
}
