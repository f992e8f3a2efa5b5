/*
 * Tests the request manager's idempotency records against a database rebuilt for each test. A
 * request id is recorded under the command type's name, and ExistAsync reports it. Recording the
 * same id again throws EventsDomainException. Each step uses its own context, so every check reads
 * the stored row instead of a tracked entity.
 */
using Ixdalin.Events.Domain.Exceptions;
using Ixdalin.Events.Infrastructure.Idempotency;
using Ixdalin.Events.Stubs;
using MediatR;
using System;
using System.Threading.Tasks;
using Xunit;

namespace Ixdalin.Events.Infrastructure.Tests
{
    public class RequestManagerTests
    {
        /// <summary>
        /// A new id for each test, because xUnit makes a new instance per test.
        /// </summary>
        private readonly Guid _id = Guid.NewGuid();

        public RequestManagerTests()
        {
            using var context = NewContext();
            SqlServerStandIn.CreateDatabase(context);
        }

        [Fact]
        public async Task CreateRequestForCommand_RecordsTheIdUnderTheCommandName()
        {
            using (var context = NewContext())
            {
                var manager = new RequestManager(context);
                // Before recording, the id is unknown.
                Assert.False(await manager.ExistAsync(_id));

                await manager.CreateRequestForCommandAsync<DeleteEventCommand>(_id);
            }

            using (var context = NewContext())
            {
                Assert.True(await new RequestManager(context).ExistAsync(_id));
                // The row is found by the request id, and its Name is the command type's name
                // without its namespace.
                Assert.Equal(nameof(DeleteEventCommand), context.Find<ClientRequest>(_id).Name);
            }
        }

        [Fact]
        public async Task CreateRequestForCommand_SameIdAgain_Throws()
        {
            using (var context = NewContext())
            {
                await new RequestManager(context).CreateRequestForCommandAsync<DeleteEventCommand>(_id);
            }

            // A fresh context means the repeat is detected from the stored row, not from a tracked
            // entity.
            using (var context = NewContext())
            {
                await Assert.ThrowsAsync<EventsDomainException>(
                    () => new RequestManager(context).CreateRequestForCommandAsync<DeleteEventCommand>(_id));
            }
        }

        private static EventsContext NewContext()
        {
            // The handler factory returns null for every type, since these tests add no domain
            // events; the "requests_tests" database keeps them apart from EventsTests.
            return new EventsContext(SqlServerStandIn.Options("requests_tests"), new Mediator(type => null));
        }

        /// <summary>
        /// Empty on purpose: only its name is recorded with the request id.
        /// </summary>
        private class DeleteEventCommand
        {
        }
    }
}
