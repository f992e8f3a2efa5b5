using MediatR;
using System.Collections.Generic;

namespace Ixdalin.Events.Domain.Common
{
    /// <summary>
    /// Base of the stored entities; holds the domain events that are published after a successful
    /// save.
    /// </summary>
    public abstract class Entity
    {
        private List<INotification> _domainEvents;

        public IReadOnlyCollection<INotification> DomainEvents => _domainEvents?.AsReadOnly();

        public void AddDomainEvent(INotification eventItem)
        {
            _domainEvents = _domainEvents ?? new List<INotification>();
            _domainEvents.Add(eventItem);
        }

        public void ClearDomainEvents()
        {
            _domainEvents?.Clear();
        }
    }
}
