using System;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.ProductStockLocking;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.MemoryDb;

namespace Jalrinix.SparePartManagement.MemoryDb
{
    public class ProductStockLockRepository : MemoryDbRepository<ProductStockLock, Guid>, IProductStockLockRepository, ITransientDependency
    {
        public virtual async Task<ProductStockLock> FindAsync(Guid productId, Guid requestFormId)
        {
            return (await GetQueryableAsync()).FirstOrDefault(e => e.ProductId == productId && e.RequestFormId == requestFormId);
        }

        public virtual async Task<decimal> SumAsync(Guid productId)
        {
            return (await GetQueryableAsync()).Where(e => e.ProductId == productId).Sum(e => e.Quantity);
        }
    }
}
