/*
 * Records handled command ids as ClientRequest rows through EventsContext.
 * CreateRequestForCommandAsync first asks ExistAsync whether the id is already stored. If it is,
 * the method throws EventsDomainException; otherwise it adds a new row and saves at once.
 */
using System;
using System.Threading.Tasks;
using Ixdalin.Events.Domain.Exceptions;
namespace Ixdalin.Events.Infrastructure.Idempotency
{
    public class RequestManager : IRequestManager
    {
        private readonly EventsContext _context;

        public RequestManager(EventsContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public async Task<bool> ExistAsync(Guid id)
        {
            // FindAsync looks at entities already tracked by the context before querying the
            // database.
            var request = await _context.
                FindAsync<ClientRequest>(id);

            return request != null;
        }

        public async Task CreateRequestForCommandAsync<T>(Guid id)
        {
            var exists = await ExistAsync(id);

            // Name stores only the short type name of T. For example, a command type named CreateX
            // stores "CreateX", without its namespace.
            var request = exists ?
                throw new EventsDomainException($"Request with {id} already exists") :
                new ClientRequest()
                {
                    Id = id,
                    Name = typeof(T).Name,
                    Time = DateTime.UtcNow
                };

            _context.Add(request);

            // SaveChangesAsync writes every pending change tracked by this context, not only this
            // request.
            await _context.SaveChangesAsync();
        }
    }
}
