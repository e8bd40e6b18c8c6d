/*
 * Repository contract for store boxes that adds a lookup by code, which may return null.
 */
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SparePartManagement.StoreBoxes;

public interface IStoreBoxRepository : IRepository<StoreBox, Guid>
{
    Task<StoreBox?> FindByCodeAsync(string code);
}
