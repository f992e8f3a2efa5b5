/*
 * Walks through the event store end to end. It creates the schema, then stores two events whose
 * domain events reach a printing handler during the save. It shows that a repeated ExternId fails,
 * and that a delete with an outdated row version conflicts while one with the current version
 * succeeds. Finally it records a client request id twice, so the second attempt throws.
 */
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using Ixdalin.Events.Domain.Exceptions;
using Ixdalin.Events.Infrastructure;
using Ixdalin.Events.Infrastructure.Idempotency;
using Ixdalin.Events.Infrastructure.Repositories;
using Ixdalin.Events.Stubs;
using MediatR;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Events.Example
{
    /// <summary>
    /// Does the caller's part: builds the context with a mediator and runs each job of the library
    /// on the SQL Server stand-in, one context a step as a service would use one a request.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The service factory ignores the requested type and always returns a PrintingHandler;
        /// every context shares this mediator.
        /// </summary>
        private static readonly IMediator Mediator =
            new Mediator(type => new INotificationHandler<EventStored>[] { new PrintingHandler() });

        public static async Task Main()
        {
            using (var context = NewContext())
            {
                // The schema is made on its own context, and each later step opens a fresh one, so
                // no tracked entity carries over between steps.
                SqlServerStandIn.CreateDatabase(context);
            }

            using (var context = NewContext())
            {
                var repository = new EventRepository(context);
                foreach (var externId in new[] { "E-1", "E-2" })
                {
                    var ev = NewEvent(externId);
                    // The domain event is attached before Add, so it is published when this
                    // context saves.
                    ev.AddDomainEvent(new EventStored { ExternId = externId });
                    repository.Add(ev);
                }

                // Both rows go in one save, and the handler prints once for each event during it.
                Console.WriteLine($"Store two events: {(await repository.UnitOfWork.SaveEntitiesAsync()).StatusCode}");
            }

            List();

            using (var context = NewContext())
            {
                var repository = new EventRepository(context);
                // E-1 is already stored, so this save reports a failure status instead of
                // throwing.
                repository.Add(NewEvent("E-1"));
                Console.WriteLine($"Store E-1 again: {(await repository.UnitOfWork.SaveEntitiesAsync()).StatusCode}");
            }

            // Keeps the row version as it was before the update below.
            var read = Find("E-1");
            using (var context = NewContext())
            {
                // Changing the row gives it a new version in the database, so read.RowVersion
                // becomes stale.
                context.Events.Single(e => e.Id == read.Id).Text = "Door opened again";
                await context.SaveEntitiesAsync();
            }

            // Expected to report Conflict and leave E-1 in place.
            await DeleteAsync("Delete E-1 with the version read before the update", read.Id, read.RowVersion);
            // Find reads the current version again, so this delete succeeds.
            await DeleteAsync("Delete E-1 with its own version", read.Id, Find("E-1").RowVersion);

            List();

            var requestId = Guid.NewGuid();
            using (var context = NewContext())
            {
                var manager = new RequestManager(context);
                await manager.CreateRequestForCommandAsync<StoreEventCommand>(requestId);
                // The request id is stored under StoreEventCommand's name, so ExistAsync now
                // reports true.
                Console.WriteLine($"Request recorded, ExistAsync: {await manager.ExistAsync(requestId)}");
                try
                {
                    // The same id a second time throws EventsDomainException instead of adding a
                    // row.
                    await manager.CreateRequestForCommandAsync<StoreEventCommand>(requestId);
                }
                catch (EventsDomainException ex)
                {
                    Console.WriteLine($"Same request again: {ex.Message}");
                }
            }
        }

        private static EventsContext NewContext()
        {
            return new EventsContext(SqlServerStandIn.Options(), Mediator);
        }

        /// <summary>
        /// Single throws unless exactly one row matches; the failed second E-1 was never stored, so
        /// one remains.
        /// </summary>
        private static AmsEvent Find(string externId)
        {
            using var context = NewContext();
            return new EventRepository(context).GetAll().Single(e => e.ExternId == externId);
        }

        private static AmsEvent NewEvent(string externId)
        {
            // The stand-in's timestamptz takes UTC times only.
            return new AmsEvent
            {
                ExternId = externId,
                EventTypeId = "door-opened",
                CreationTime = DateTimeOffset.UtcNow,
                InsertTime = DateTimeOffset.UtcNow,
                Text = "Door opened",
                Payload = "{}"
            };
        }

        private static void List()
        {
            Console.WriteLine("Events:");
            using var context = NewContext();
            foreach (var ev in new EventRepository(context).GetAll().OrderBy(e => e.Id))
            {
                // An 8-byte row version prints as 16 hex digits.
                Console.WriteLine($"  Id {ev.Id}, ExternId {ev.ExternId}, DomainId {ev.DomainId}, EventGuid {ev.EventGuid}, RowVersion {Convert.ToHexString(ev.RowVersion)}");
            }
        }

        /// <summary>
        /// DeleteAsync only stages the removal; the save applies it and its status is printed with
        /// the step's label.
        /// </summary>
        private static async Task DeleteAsync(string step, long id, byte[] rowVersion)
        {
            using var context = NewContext();
            var repository = new EventRepository(context);
            await repository.DeleteAsync(id, rowVersion);
            Console.WriteLine($"{step}: {(await repository.UnitOfWork.SaveEntitiesAsync()).StatusCode}");
        }

        /// <summary>
        /// Empty on purpose: only its name is recorded with a request id.
        /// </summary>
        private class StoreEventCommand
        {
        }

        private class EventStored : INotification
        {
            public string ExternId { get; set; }
        }

        private class PrintingHandler : INotificationHandler<EventStored>
        {
            public Task Handle(EventStored notification, CancellationToken cancellationToken)
            {
                Console.WriteLine($"  Handler received EventStored for {notification.ExternId}");
                return Task.CompletedTask;
            }
        }
    }
}
