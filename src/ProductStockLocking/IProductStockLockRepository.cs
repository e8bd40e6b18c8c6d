/*
 * Finds the lock for one product and request form pair, and sums a product's locks as a decimal.
 */
using System;
using Volo.Abp.Domain.Repositories;
using System.Threading.Tasks;

namespace Jalrinix.SparePartManagement.ProductStockLocking
{
    public interface IProductStockLockRepository : IRepository<ProductStockLock, Guid>
    {
        Task<ProductStockLock> FindAsync(Guid productId, Guid requestFormId);
        Task<decimal> SumAsync(Guid productId);
    }
}
