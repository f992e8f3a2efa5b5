/*
 * Contract for checking and recording command ids so that each id is accepted once.
 */
using System;
using System.Threading.Tasks;

namespace Ixdalin.Events.Infrastructure.Idempotency
{
    public interface IRequestManager
    {
        Task<bool> ExistAsync(Guid id);

        Task CreateRequestForCommandAsync<T>(Guid id);
    }
}
