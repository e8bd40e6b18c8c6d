/*
 * Reads product stock rows from the in-memory store, either as a total over all rows or as the row
 * for one product.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.ProductStocks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.MemoryDb;

namespace Jalrinix.SparePartManagement.MemoryDb
{
    public class ProductStockRepository : MemoryDbRepository<ProductStock, Guid>, IProductStockRepository, ITransientDependency
    {
        public virtual async Task<decimal> GetTotalStockAsync(CancellationToken cancellationToken = default)
        {
            // Sums TotalQuantity over every stored row and returns 0 when there are none.
            return (await GetQueryableAsync()).Sum(e => e.TotalQuantity);
        }

        public virtual async Task<ProductStock> FindByProductIdAsync(Guid productId, CancellationToken cancellationToken = default)
        {
            // Returns null when the product has no row. If several rows match, it returns the
            // first in store order.
            return (await GetQueryableAsync()).FirstOrDefault(e => e.ProductId == productId);
        }
    }
}
