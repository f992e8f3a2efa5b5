/*
 * Saves pending changes and reports the outcome as a DomainResponse instead of throwing.
 */
using Ixdalin.Events.Domain.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Events.Domain.Common
{
    public interface IUnitOfWork
    {
        Task<DomainResponse> SaveEntitiesAsync(CancellationToken cancellationToken = default);
    }
}
