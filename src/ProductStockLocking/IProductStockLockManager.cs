/*
 * Locks and unlocks a decimal quantity of a product for a request form. Unlocking names the lock
 * by the same product and request form pair used to create it.
 */
using System;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Services;
using System.Threading.Tasks;

namespace Jalrinix.SparePartManagement.ProductStockLocking
{
    public interface IProductStockLockManager:IDomainService
    {
        Task<ProductStockLock> LockAsync(Guid productId,Guid requestFormId,decimal quantity);

        Task UnlockAsync(Guid productId, Guid requestFormId);
    }
}
