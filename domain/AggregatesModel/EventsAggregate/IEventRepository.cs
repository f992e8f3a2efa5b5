/*
 * Declares the event store's operations: adding, deleting by id and row version, and an untracked
 * query, all applied when UnitOfWork saves.
 */
using Ixdalin.Events.Domain.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Events.Domain.AggregatesModel.EventsAggregate
{
    public interface IEventRepository
    {
        IUnitOfWork UnitOfWork { get; }

        SemaphoreSlim Lock { get; }

        AmsEvent Add(AmsEvent ev);

        Task DeleteAsync(long evId, byte[] rowVersion);

        IQueryable<AmsEvent> GetAll();
    }
}
