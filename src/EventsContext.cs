/*
 * Stores events through Entity Framework Core and serves as the unit of work that repositories
 * expose. SaveEntitiesAsync gathers notifications raised by tracked entities, writes all pending
 * changes, clears those notifications, then publishes them through the mediator, returning a
 * DomainResponse instead of throwing.
 */
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using Ixdalin.Events.Domain.Common;
using Ixdalin.Events.Domain.Models;
using Ixdalin.Events.Infrastructure.EntityConfigurations;
using Ixdalin.Events.Infrastructure.Extensions;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Events.Infrastructure
{
    public class EventsContext : DbContext, IUnitOfWork
    {
        private readonly IMediator _mediator;

        public const string DefaultSchema = "event";

        public DbSet<AmsEvent> Events { get; set; }

        public EventsContext(DbContextOptions<EventsContext> options, IMediator mediator) : base(options)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new ClientRequestEntityTypeConfiguration());
            modelBuilder.ApplyConfiguration(new AmsEventEntityTypeConfiguration());
        }

        /// <summary>
        /// Publishing comes after the write, so a failed save publishes nothing; a failure while
        /// publishing is still caught and reported as InternalServerError although the rows are
        /// already stored.
        /// </summary>
        public async Task<DomainResponse> SaveEntitiesAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // Gathered before saving because entities deleted by this save are detached
                // afterwards and would no longer appear in the change tracker.
                var domainEvents = CollectDomainEvents(this);

                await SaveChangesAsync(true, cancellationToken);

                // The gathered events are cleared from the entities that stay tracked, so a later
                // save does not publish them again.
                foreach (var entry in ChangeTracker.Entries<Entity>())
                {
                    entry.Entity.ClearDomainEvents();
                }

                await _mediator.PublishAsync(domainEvents);

                return DomainResponse.Success;
            }
            catch (DbUpdateConcurrencyException ex)
            {
                // Raised when a row version check matches no row, such as a delete carrying an
                // outdated row version.
                return DomainResponse.Failed(HttpStatusCode.Conflict, ex);
            }
            catch (Exception ex)
            {
                return DomainResponse.Failed(HttpStatusCode.InternalServerError, ex);
            }
        }

        private static IList<INotification> CollectDomainEvents(DbContext context)
        {
            // Null or empty event collections are skipped so SelectMany never meets null; ToList
            // builds a separate list that is unaffected by the later ClearDomainEvents calls.
            return context.ChangeTracker
                .Entries<Entity>()
                .Where(e => e.Entity.DomainEvents != null && e.Entity.DomainEvents.Any())
                .SelectMany(x => x.Entity.DomainEvents).ToList();
        }
    }
}
