/*
 * Stores stock locks, each tying a quantity of a product to one request form, and allows at most
 * one lock for each product and form pair. InsertAsync checks for an existing pair through
 * FindAsync before it hands the entity to the base insert. SumAsync gives the total quantity
 * locked for a product across all forms.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp;
using Jalrinix.SparePartManagement.ProductStockLocking;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.MemoryDb;

namespace Jalrinix.SparePartManagement.MemoryDb
{
    public class ProductStockLockRepository : MemoryDbRepository<ProductStockLock, Guid>, IProductStockLockRepository, ITransientDependency
    {
        /// <summary>
        /// A lock is keyed by product and request form, so a second lock for the pair is refused.
        /// </summary>
        public override async Task<ProductStockLock> InsertAsync(ProductStockLock entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            // The check runs before base.InsertAsync, so a refused lock leaves nothing stored.
            if (await FindAsync(entity.ProductId, entity.RequestFormId) != null)
            {
                throw new AbpException($"A lock for product {entity.ProductId} and request form {entity.RequestFormId} already exists.");
            }

            return await base.InsertAsync(entity, autoSave, cancellationToken);
        }

        public virtual async Task<ProductStockLock> FindAsync(Guid productId, Guid requestFormId)
        {
            // Matches both ids exactly and returns null when the pair has no lock.
            return (await GetQueryableAsync()).FirstOrDefault(e => e.ProductId == productId && e.RequestFormId == requestFormId);
        }

        public virtual async Task<decimal> SumAsync(Guid productId)
        {
            // Adds the lock quantities for the product across every request form. For example,
            // locks of 3 and 5 on two forms give 8, and no locks give 0.
            return (await GetQueryableAsync()).Where(e => e.ProductId == productId).Sum(e => e.Quantity);
        }
    }
}
