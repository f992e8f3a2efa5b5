/*
 * Wraps EventsContext for adding, deleting and querying events, exposing the context as the unit
 * of work. Add and DeleteAsync only change tracked state; nothing reaches the database until
 * UnitOfWork.SaveEntitiesAsync runs.
 */
using Ixdalin.Events.Domain.AggregatesModel.EventsAggregate;
using Ixdalin.Events.Domain.Common;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Events.Infrastructure.Repositories
{
    public class EventRepository : IEventRepository
    {
        private readonly EventsContext _context;

        public EventRepository(EventsContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
            // One slot means at most one caller can hold the lock at a time.
            Lock = new SemaphoreSlim(1, 1);
        }

        public IUnitOfWork UnitOfWork => _context;
        public SemaphoreSlim Lock { get; }

        public AmsEvent Add(AmsEvent ev)
        {
            if (ev == null)
            {
                throw new ArgumentNullException(nameof(ev));
            }

            return _context.Events.Add(ev).Entity;
        }

        public async Task DeleteAsync(long evId, byte[] rowVersion)
        {
            // An empty row version is rejected the same way as null.
            if (rowVersion == null || rowVersion.Length == 0)
            {
                throw new ArgumentNullException(nameof(rowVersion));
            }

            var ev = await _context.Events.SingleOrDefaultAsync(e => e.Id == evId);

            // An unknown id is ignored without error.
            if(ev != null)
            {
                // Overriding the original row version makes the save check the caller's version,
                // so a stale value yields a Conflict response.
                _context.Entry(ev).OriginalValues[nameof(AmsEvent.RowVersion)] = rowVersion;
                _context.Events.Remove(ev);
            }
        }

        public IQueryable<AmsEvent> GetAll()
        {
            // Results are untracked, so edits to them are not saved.
            return _context.Events.AsNoTracking();
        }
    }
}
