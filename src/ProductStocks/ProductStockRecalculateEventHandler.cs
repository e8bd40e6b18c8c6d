/*
 * On a ProductStockRecalculateEventData event, recomputes the product's stock through
 * IProductStockManager. It then writes the resulting TotalQuantity onto the product as its current
 * stock.
 */
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.Products;
using Jalrinix.SparePartManagement.ProductStocks.Etos;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.ProductStocks
{
    /// <summary>
    /// 出入库单完成或作废后，重新计算产品库存，并同步产品的当前库存
    /// </summary>
    public class ProductStockRecalculateEventHandler : ILocalEventHandler<ProductStockRecalculateEventData>, ITransientDependency
    {
        private readonly IProductStockManager _productStockManager;
        private readonly IProductRepository _productRepository;
        private readonly ICurrentTenant _currentTenant;

        public ProductStockRecalculateEventHandler(IProductStockManager productStockManager,
            IProductRepository productRepository, ICurrentTenant currentTenant)
        {
            _productStockManager = productStockManager;
            _productRepository = productRepository;
            _currentTenant = currentTenant;
        }

        public virtual async Task HandleEventAsync(ProductStockRecalculateEventData eventData)
        {
            // Runs everything under the event's tenant rather than the ambient one, so the
            // recalculation and the product lookup see that tenant's data. Disposing the scope
            // restores the previous tenant.
            using (_currentTenant.Change(eventData.TenantId))
            {
                var productStock = await _productStockManager.RecalculateAsync(eventData.ProductId).ConfigureAwait(false);
                var product = await _productRepository.FindAsync(eventData.ProductId).ConfigureAwait(false);
                // RecalculateAsync runs before the lookup, so it runs even for a missing product;
                // in that case only the product update is skipped.
                if (product != null)
                {
                    product.SetCurrentStock(productStock.TotalQuantity);
                    // autoSave true writes the change at once instead of when the unit of work
                    // completes.
                    await _productRepository.UpdateAsync(product, true).ConfigureAwait(false);
                }
            }
        }
    }
}
