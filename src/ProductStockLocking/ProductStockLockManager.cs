using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using Volo.Abp.DependencyInjection;
using Volo.Abp.BackgroundJobs;
using Microsoft.Extensions.Options;
using Volo.Abp.Threading;
using Volo.Abp;

namespace Jalrinix.SparePartManagement.ProductStockLocking
{
    /// <summary>
    /// <see cref="ProductStockLock"/>的领域服务类
    /// </summary>
    public class ProductStockLockManager
        : DomainService
        , IProductStockLockManager
        , ITransientDependency
    {
        private readonly IProductStockLockRepository _productStockLockRepository;

        /// <summary>
        /// 构造一个 <see cref="ProductStockLockManager"/>实例
        /// </summary>
        public ProductStockLockManager(IProductStockLockRepository productStockLockRepository)
        {
            _productStockLockRepository = productStockLockRepository;
        }

        /// <summary>
        /// 锁定库存
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="requestFormId"></param>
        /// <param name="quantity"></param>
        /// <returns></returns>
        public async Task<ProductStockLock> LockAsync(Guid productId, Guid requestFormId, decimal quantity)
        {
            try
            {
                // Only writes a lock record; ProductStock counts are not changed here.
                var productStockLock = new ProductStockLock(Guid.NewGuid(), productId, requestFormId, quantity);

                // Saved at once, so an insert failure surfaces inside this try block and is
                // logged.
                return await _productStockLockRepository.InsertAsync(productStockLock, true).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Any failure is logged and rethrown, so callers never go on without a lock.
                Logger.LogWarning("锁定库存失败！");
                Logger.LogException(ex);
                throw;
            }
        }


        /// <summary>
        /// 解锁库存
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="requestFormId"></param>
        /// <returns></returns>
        public async Task UnlockAsync(Guid productId, Guid requestFormId)
        {
            try
            {
                // Finds the lock by product and request form; when none exists nothing is deleted
                // and no error is raised.
                var productStockLock = await _productStockLockRepository.FindAsync(productId, requestFormId).ConfigureAwait(false);
                if (productStockLock != null)
                {
                    // Removes only the lock record; ProductStock locked and available counts are
                    // not changed here.
                    await _productStockLockRepository.DeleteAsync(productStockLock, true).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown, so callers know the lock may remain.
                Logger.LogWarning("解锁库存出错！");
                Logger.LogException(ex);
                throw;
            }
        }
    }
}
