using Jalrinix.SparePartManagement.ProductStocks;
using Microsoft.Extensions.Logging;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.DependencyInjection;

namespace Jalrinix.SparePartManagement.Products
{
    /// <summary>
    /// 产品库存，新建时创建同步任务
    /// </summary>
    public class ProductStockCreateJob : AsyncBackgroundJob<ProductStockCreateJobArgs>, ITransientDependency
    {
        protected IProductStockManager ProductStockManager { get; }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="productStockManager"></param>
        public ProductStockCreateJob( IProductStockManager productStockManager)
        {
            ProductStockManager = productStockManager;
        }
        /// <summary>
        /// 执行任务
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public override async System.Threading.Tasks.Task ExecuteAsync(ProductStockCreateJobArgs args)
        {
            // Errors are logged and rethrown, so the job counts as failed and is retried.
            try
            {
                // Starts the product with zero stock in every quantity.
                await ProductStockManager.CreateAsync(args.ProductId, 0, 0, 0).ConfigureAwait(false);
            }
            catch (System.Exception ex)
            {

                Logger.LogException(ex);
                throw;
            }

        }

    }
}
