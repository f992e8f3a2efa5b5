/*
 * Lets Entity Framework Core design-time tools, such as migrations, build an EventsContext without
 * the application's service container. It points the context at a local SQL Server database and
 * supplies a mediator that does nothing, since the constructor rejects a null mediator.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Events.Infrastructure
{
    [ExcludeFromCodeCoverage]
    public class EventsContextDesignFactory : IDesignTimeDbContextFactory<EventsContext>
    {
        public EventsContext CreateDbContext(string[] args)
        {
            // ConnectRetryCount=0 turns off reconnect retries, so a missing local server fails the
            // tool at once.
            return new EventsContext(
                new DbContextOptionsBuilder<EventsContext>()
                    .UseSqlServer("Server=(localdb)\\mssqllocaldb;Database=Ixdalin.EventDb;Trusted_Connection=True;ConnectRetryCount=0")
                    .Options, new NullMediator());
        }

        /// <summary>
        /// Null pattern implementation for design-time use.
        /// </summary>
        private class NullMediator : IMediator
        {
            /// <summary>
            /// Both Publish overloads finish immediately without delivering anything.
            /// </summary>
            public Task Publish(object notification, CancellationToken cancellationToken = default(CancellationToken)) => Task.CompletedTask;
            public Task Publish<TNotification>(TNotification notification, CancellationToken cancellationToken = default(CancellationToken)) where TNotification : INotification => Task.CompletedTask;
            /// <summary>
            /// Send returns the type's default value, which is null for reference types, so nothing
            /// may rely on a real response here.
            /// </summary>
            public Task<TResponse> Send<TResponse>(IRequest<TResponse> request, CancellationToken cancellationToken = default(CancellationToken)) => Task.FromResult(default(TResponse));
            public Task<object> Send(object request, CancellationToken cancellationToken = default(CancellationToken)) => Task.FromResult(default(object));
        }
    }
}
