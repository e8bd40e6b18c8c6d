/*
 * Applies stock operations to the single ProductStock row of a product, each found by product id
 * through the stock repository. Add, Check and Recalculate first create a zero row through
 * CreateAsync when none exists, while Subtract and Release return null and Lock throws. Each
 * change goes through a ProductStock method that keeps total equal to available plus locked when
 * that held before, and is saved at once with UpdateAsync(…, true). Recalculate rebuilds all
 * figures from SKU quantities and the lock records written by ProductStockLockManager, while the
 * category total reads Product.CurrentStock instead.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.ProductStockLocking;
using Jalrinix.SparePartManagement.Products;
using Volo.Abp;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using Volo.Abp.DependencyInjection;
using Volo.Abp.BackgroundJobs;
using Microsoft.Extensions.Options;
using Volo.Abp.Threading;
using System.Threading;
using Volo.Abp.Uow;

namespace Jalrinix.SparePartManagement.ProductStocks
{
    /// <summary>
    /// <see cref="ProductStock"/>的领域服务类
    /// </summary>
    public class ProductStockManager
        : DomainService
        , IProductStockManager
        , ITransientDependency
    {
        /// <summary>
        /// Read only by GetStockByCategotyAsync.
        /// </summary>
        private readonly IProductRepository _productRepository;
        /// <summary>
        /// Read only by RecalculateAsync, for the SKU quantity total.
        /// </summary>
        private readonly IProductSkuRepository _productSkuRepository;
        private readonly IProductStockRepository _productStockRepository;
        /// <summary>
        /// Read only by RecalculateAsync, for the locked total.
        /// </summary>
        private readonly IProductStockLockRepository _productStockLockRepository;

        /// <summary>
        /// 工作单元管理器
        /// </summary>
        protected IUnitOfWorkManager _unitOfWorkManager;

        /// <summary>
        /// 构造一个 <see cref="ProductStockManager"/>实例
        /// </summary>
        public ProductStockManager(IProductRepository productRepository,
            IProductSkuRepository productSkuRepository,
            IProductStockRepository productStockRepository,
            IProductStockLockRepository productStockLockRepository,
            IUnitOfWorkManager unitOfWorkManager)
        {
            _productRepository = productRepository;
            _productSkuRepository = productSkuRepository;
            _productStockRepository = productStockRepository;
            _productStockLockRepository = productStockLockRepository;
            _unitOfWorkManager = unitOfWorkManager;
        }

        /// <summary>
        /// 新建一个<see cref="ProductStock"/>对象
        /// </summary>
        /// <param name="productId">产品ID</param>
        /// <param name="totalQuantity">总库存</param>
        /// <param name="availableQuantity">可用库存</param>
        /// <param name="lockedQuantity">已锁定库存</param>
        /// <returns>A task to wait asynchronous operation.</returns>
        public virtual async Task<ProductStock> CreateAsync(
            Guid productId,
            decimal totalQuantity,
            decimal availableQuantity,
            decimal lockedQuantity = 0)
        {
            // requiresNew gives the lookup and insert their own unit of work, committed before
            // returning, so the new row is saved apart from any unit of work the caller is in.
            using (var uow = _unitOfWorkManager.Begin(requiresNew: true))
            {
                var entity = await _productStockRepository.FindByProductIdAsync(productId).ConfigureAwait(false);
                // When the product already has a row it is returned as found and the quantity
                // arguments are ignored.
                if (entity == null)
                {
                    entity = new ProductStock(
                      id: GuidGenerator.Create(),
                      productId,
                      totalQuantity, availableQuantity, lockedQuantity
                    );

                    entity = await _productStockRepository.InsertAsync(entity, true).ConfigureAwait(false);
                }
                await uow.CompleteAsync().ConfigureAwait(false);
                return entity;
            }
        }

        /// <summary>
        /// 根据产品ID获取关联的产品库存
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public async Task<ProductStock> GetByProductIdAsync(Guid productId)
        {
            return await _productStockRepository.FindByProductIdAsync(productId).ConfigureAwait(false);
        }

        /// <summary>
        /// 根据产品类型ID，统计产品库存数量
        /// </summary>
        /// <param name="categoryId"></param>
        /// <returns></returns>
        public virtual async Task<decimal> GetStockByCategotyAsync(Guid categoryId)
        {
            // Products without a category are left out; an empty match sums to 0.
            var rs = await _productRepository.GetListAsync(x => x.ProductCategoryId.HasValue && x.ProductCategoryId.Value == categoryId).ConfigureAwait(false);
            // The figure comes from Product.CurrentStock, not from the ProductStock rows this
            // class keeps.
            return rs.Sum(x => x.CurrentStock);
        }

        /// <summary>
        /// 增加已有产品的库存数，计算库存的时候增加库存
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="quantity"></param>
        /// <returns></returns>
        public async Task<ProductStock> AddAsync(Guid productId, decimal quantity)
        {
            var productStock = await _productStockRepository.FindByProductIdAsync(productId).ConfigureAwait(false);
            // A missing row is created at zero first, so a first Add of 5 ends at total 5,
            // available 5, locked 0.
            if (productStock == null)
                productStock = await CreateAsync(productId, 0, 0).ConfigureAwait(false);

            productStock.Add(quantity);
            await _productStockRepository.UpdateAsync(productStock, true).ConfigureAwait(false);
            return productStock;
        }

        /// <summary>
        /// 减去已有产品的库存数，计算库存的时候扣减库存
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="quantity"></param>
        /// <returns></returns>
        public async Task<ProductStock> SubtractAsync(Guid productId, decimal quantity)
        {
            var productStock = await _productStockRepository.FindByProductIdAsync(productId).ConfigureAwait(false);
            // With no row nothing is subtracted and null is returned without error; with a row,
            // ProductStock.Subtract throws when available is below the amount.
            if (productStock != null)
            {
                productStock.Subtract(quantity);
                await _productStockRepository.UpdateAsync(productStock, true).ConfigureAwait(false);
            }
            return productStock;
        }

        /// <summary>
        /// 锁定库存
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="quantity"></param>
        /// <returns></returns>
        /// <exception cref="BusinessException"></exception>
        public async Task<ProductStock> LockAsync(Guid productId, decimal quantity)
        {
            var productStock = await _productStockRepository.FindByProductIdAsync(productId).ConfigureAwait(false);
            if (productStock == null)
            {
                // A missing row is a coded business error here, unlike the null that SubtractAsync
                // and ReleaseAsync return.
                throw new BusinessException("SparePartManagement:00005")
                    .WithData("ProductId", productId);
            }
            // Checked before ProductStock.Lock so the caller gets error 00006 with the available
            // amount; available 3 and a lock of 5 fails with CurrentStock 3.
            if (productStock.AvailableQuantity < quantity)
            {
                throw new BusinessException("SparePartManagement:00006")
                    .WithData("ProductId", productId)
                    .WithData("CurrentStock", productStock.AvailableQuantity);
            }
            productStock.Lock(quantity);
            productStock = await _productStockRepository.UpdateAsync(productStock, true).ConfigureAwait(false);
            return productStock;
        }

        /// <summary>
        /// 释放库存
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="quantity"></param>
        /// <returns></returns>
        public async Task<ProductStock> ReleaseAsync(Guid productId, decimal quantity)
        {
            var productStock = await _productStockRepository.FindByProductIdAsync(productId).ConfigureAwait(false);
            // Null is returned when no row exists; otherwise Release throws if locked is below the
            // amount, for example locked 2 and release 3.
            if (productStock != null)
            {
                productStock.Release(quantity);
                await _productStockRepository.UpdateAsync(productStock, true).ConfigureAwait(false);
            }
            return productStock;
        }

        /// <summary>
        /// 盘点产品库存为新数量
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="totalQuantity"></param>
        /// <returns></returns>
        public async Task<ProductStock> CheckAsync(Guid productId, decimal totalQuantity)
        {
            var productStock = await _productStockRepository.FindByProductIdAsync(productId).ConfigureAwait(false);
            // A counted product with no stock row gets one at zero before the count is applied.
            if (productStock == null)
                productStock = await CreateAsync(productId, 0, 0).ConfigureAwait(false);
            // The count replaces the total and keeps locked: locked 4 and a count of 10 gives
            // available 6.
            productStock.Check(totalQuantity);
            productStock = await _productStockRepository.UpdateAsync(productStock, true).ConfigureAwait(false);
            return productStock;
        }

        /// <summary>
        /// 根据产品主档中的所有SKU数量和产品锁定表的锁定总数，重新计算“产品总数”、“锁定数”和“可用数”
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public async Task<ProductStock> RecalculateAsync(Guid productId)
        {
            var productStock = await _productStockRepository.FindByProductIdAsync(productId).ConfigureAwait(false);

            if (productStock == null)
                productStock = await CreateAsync(productId, 0, 0).ConfigureAwait(false);

            // The SKU repository's SumAsync gives the total and the lock repository's SumAsync the
            // locked amount; SKUs summing to 12 and locks to 5 give total 12, locked 5, available
            // 7.
            var totalCount = await _productSkuRepository.SumAsync(productId).ConfigureAwait(false);
            var totalLockeds = await _productStockLockRepository.SumAsync(productId).ConfigureAwait(false);
            // All three figures are overwritten, so earlier Add, Lock or Check results on this row
            // are replaced.
            productStock.Recalculate(totalCount, totalLockeds);
            await _productStockRepository.UpdateAsync(productStock, true).ConfigureAwait(false);
            return productStock;
        }
    }
}
