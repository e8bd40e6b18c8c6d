/*
 * Looks up StoreBox entities in the in-memory store by an exact, case-sensitive match on Code; the
 * result is null when no box has that code.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.StoreBoxes;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.MemoryDb;

namespace Jalrinix.SparePartManagement.MemoryDb
{
    public class StoreBoxRepository : MemoryDbRepository<StoreBox, Guid>, IStoreBoxRepository, ITransientDependency
    {
        public virtual async Task<StoreBox?> FindByCodeAsync(string code)
        {
            return (await GetQueryableAsync()).FirstOrDefault(e => e.Code == code);
        }
    }
}
