/*
 * Tests the event repository and unit of work against a database rebuilt for each test. Each test
 * uses short-lived contexts, so checks read what the database holds rather than tracked instances.
 * Domain events reach a handler that appends them to _published, which shows what a save
 * published. The tests cover database-filled columns on insert, a repeated ExternId failing
 * without publishing, GetAll being an untracked filterable query, and deletes with current, stale,
 * missing or unknown versions and ids.
 */
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using Ixdalin.Events.Domain.Models;
using Ixdalin.Events.Infrastructure.Repositories;
using Ixdalin.Events.Stubs;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Ixdalin.Events.Infrastructure.Tests
{
    public class EventsTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this list starts empty every time; every
        /// context of one test shares it through its handler.
        /// </summary>
        private readonly List<Stored> _published = new List<Stored>();

        /// <summary>
        /// Runs before every test, so each test starts on the database exactly as CreateDatabase
        /// leaves it.
        /// </summary>
        public EventsTests()
        {
            using var context = NewContext();
            SqlServerStandIn.CreateDatabase(context);
        }

        [Fact]
        public async Task Save_StoresEventsWithDatabaseValuesAndPublishesDomainEvents()
        {
            using (var context = NewContext())
            {
                var repository = new EventRepository(context);
                var first = NewEvent("1");
                first.AddDomainEvent(new Stored { ExternId = "1" });
                repository.Add(first);
                repository.Add(NewEvent("2"));

                var response = await repository.UnitOfWork.SaveEntitiesAsync();

                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                // Only the first event carried a domain event, so exactly one notification
                // arrives.
                Assert.Equal("1", Assert.Single(_published).ExternId);

                // A later save on the same context does not publish the event again.
                first.Text = "changed";
                Assert.Equal(DomainResponse.Success, await repository.UnitOfWork.SaveEntitiesAsync());
                Assert.Single(_published);
            }

            // A fresh context reads values from the database, not from the instances saved above.
            using (var context = NewContext())
            {
                var stored = new EventRepository(context).GetAll().OrderBy(e => e.ExternId).ToList();

                Assert.Equal(new[] { "1", "2" }, stored.Select(e => e.ExternId));
                // NewEvent leaves DomainId null, so "ACE" comes from the database.
                Assert.All(stored, e => Assert.Equal("ACE", e.DomainId));
                Assert.All(stored, e => Assert.NotEqual(Guid.Empty, e.EventGuid));
                Assert.NotEqual(stored[0].EventGuid, stored[1].EventGuid);
                // The row version comes back as 8 bytes.
                Assert.All(stored, e => Assert.Equal(8, e.RowVersion.Length));
            }
        }

        [Fact]
        public async Task Save_WithRepeatedExternId_FailsAndPublishesNothing()
        {
            await StoreAsync(NewEvent("1"));
            using var context = NewContext();
            var repeated = NewEvent("1");
            repeated.DomainId = "OTHER";
            repeated.AddDomainEvent(new Stored { ExternId = "1" });
            new EventRepository(context).Add(repeated);

            // The context is the unit of work, so saving it directly matches
            // UnitOfWork.SaveEntitiesAsync.
            var response = await context.SaveEntitiesAsync();

            // Only DomainId differs from the stored row, so ExternId alone is enough to make the
            // database reject it.
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.IsType<DbUpdateException>(response.Exception);
            // The failed save publishes nothing, not even the attached domain event.
            Assert.Empty(_published);
        }

        [Fact]
        public async Task GetAll_IsAnUntrackedQueryTheCallerFilters()
        {
            var events = new[] { NewEvent("1"), NewEvent("2"), NewEvent("3") };
            events[0].PersonId = events[2].PersonId = "P1";
            events[1].PersonId = "P2";
            await StoreAsync(events);
            using var context = NewContext();

            var found = new EventRepository(context).GetAll()
                .Where(e => e.PersonId == "P1").OrderBy(e => e.ExternId).ToList();

            Assert.Equal(new[] { "1", "3" }, found.Select(e => e.ExternId));
            // The query tracks nothing, so filtering and reading leave the change tracker empty.
            Assert.Empty(context.ChangeTracker.Entries());
        }

        [Fact]
        public async Task Delete_WithStoredVersion_RemovesTheRow()
        {
            var stored = await StoreAsync(NewEvent("1"));
            using (var context = NewContext())
            {
                var repository = new EventRepository(context);

                // DeleteAsync only stages the delete; the save on the next line removes the row.
                await repository.DeleteAsync(stored.Id, stored.RowVersion);

                Assert.Equal(HttpStatusCode.OK, (await repository.UnitOfWork.SaveEntitiesAsync()).StatusCode);
            }

            Assert.Equal(0, Count());
        }

        [Fact]
        public async Task Delete_WithStaleVersion_ConflictsAndKeepsTheRow()
        {
            var stored = await StoreAsync(NewEvent("1"));
            // Copied before the update, so it no longer matches the row afterwards.
            var staleVersion = stored.RowVersion;
            using (var context = NewContext())
            {
                context.Events.Single().Text = "changed";
                // The update gives the row a new version, which makes staleVersion outdated.
                await context.SaveEntitiesAsync();
            }

            using (var context = NewContext())
            {
                var repository = new EventRepository(context);
                await repository.DeleteAsync(stored.Id, staleVersion);

                var response = await repository.UnitOfWork.SaveEntitiesAsync();

                Assert.Equal(HttpStatusCode.Conflict, response.StatusCode);
                // The mismatch is reported as Conflict with the concurrency exception rather than
                // thrown.
                Assert.IsType<DbUpdateConcurrencyException>(response.Exception);
            }

            // The conflicting delete left the row in place.
            Assert.Equal(1, Count());
        }

        [Fact]
        public async Task Delete_WithoutVersion_Throws()
        {
            var stored = await StoreAsync(NewEvent("1"));
            using var context = NewContext();
            var repository = new EventRepository(context);

            // A null version and an empty array are both rejected with ArgumentNullException
            // before anything is staged.
            await Assert.ThrowsAsync<ArgumentNullException>(() => repository.DeleteAsync(stored.Id, null));
            await Assert.ThrowsAsync<ArgumentNullException>(() => repository.DeleteAsync(stored.Id, new byte[0]));
        }

        [Fact]
        public async Task Delete_UnknownId_RemovesNothing()
        {
            var stored = await StoreAsync(NewEvent("1"));
            using (var context = NewContext())
            {
                var repository = new EventRepository(context);

                // No row has this id, yet the save still reports OK and the one stored row stays.
                await repository.DeleteAsync(stored.Id + 1, stored.RowVersion);

                Assert.Equal(HttpStatusCode.OK, (await repository.UnitOfWork.SaveEntitiesAsync()).StatusCode);
            }

            Assert.Equal(1, Count());
        }

        /// <summary>
        /// Each context gets its own Mediator over a handler that appends to this test's _published
        /// list, and uses the "events_tests" database.
        /// </summary>
        private EventsContext NewContext()
        {
            // MediatR asks its service factory for the handlers of each published notification type.
            return new EventsContext(SqlServerStandIn.Options("events_tests"),
                new Mediator(type => new INotificationHandler<Stored>[] { new StoredHandler(_published) }));
        }

        private static AmsEvent NewEvent(string externId)
        {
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

        /// <summary>
        /// Stores all events in one save and asserts it succeeded. It returns the first instance,
        /// which now holds its database-filled Id and RowVersion for later deletes.
        /// </summary>
        private async Task<AmsEvent> StoreAsync(params AmsEvent[] events)
        {
            using var context = NewContext();
            var repository = new EventRepository(context);
            foreach (var ev in events)
            {
                repository.Add(ev);
            }

            Assert.Equal(DomainResponse.Success, await repository.UnitOfWork.SaveEntitiesAsync());
            return events[0];
        }

        /// <summary>
        /// Counts through a new context, so it sees only what the database holds.
        /// </summary>
        private int Count()
        {
            using var context = NewContext();
            return new EventRepository(context).GetAll().Count();
        }

        public class Stored : INotification
        {
            public string ExternId { get; set; }
        }

        private class StoredHandler : INotificationHandler<Stored>
        {
            private readonly List<Stored> _published;

            public StoredHandler(List<Stored> published)
            {
                _published = published;
            }

            public Task Handle(Stored notification, CancellationToken cancellationToken)
            {
                _published.Add(notification);
                return Task.CompletedTask;
            }
        }
    }
}
