/*
 * Publishes a sequence of MediatR notifications concurrently rather than one after another. The
 * returned task completes when every publish has completed, and it faults if any publish faults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using Ixdalin.Events.Infrastructure;
using MediatR;

namespace Ixdalin.Events.Infrastructure.Extensions
{
    public static class MediatorExtension
    {
        public static Task PublishAsync(this IMediator mediator, IEnumerable<INotification> domainEvents)
        {
            // The method is not async, so null arguments throw synchronously to the caller instead
            // of faulting the returned task.
            if (mediator == null)
            {
                throw new ArgumentNullException(nameof(mediator));
            }

            if (domainEvents == null)
            {
                throw new ArgumentNullException(nameof(domainEvents));
            }

            // WhenAll enumerates the lazy Select immediately, so every Publish call starts before
            // this returns. An empty sequence gives an already completed task.
            return Task.WhenAll(domainEvents.Select(domainEvent => mediator.Publish(domainEvent)));
        }
    }
}
