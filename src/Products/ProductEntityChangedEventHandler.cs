/*
 * Reacts to product create and update events on the local event bus. An update evicts the
 * product's entry from the must-return cache. The key is the product Id string, the same key
 * ProductManager.IsMustReturnedAsync uses, so the next lookup recomputes the value. A create
 * enqueues a background job that sets up the product's stock record, so that work does not run
 * inline.
 */
using System.Threading.Tasks;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.Caching;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;
using Volo.Abp.Uow;

namespace Jalrinix.SparePartManagement.Products
{
   

    /// <summary>
    /// 使用后台任务，并捕获异常
    /// </summary>
    public class ProductEntityChangedEventHandler : ILocalEventHandler<EntityCreatedEventData<Product>>, ILocalEventHandler<EntityUpdatedEventData<Product>>, ITransientDependency
    {

        /// <summary>
        /// The same cache ProductManager fills. This handler only removes entries from it.
        /// </summary>
        protected IDistributedCache<ProductIsMustReturnedCachedItem> DistributedCache { get; }

        /// <summary>
        /// The enqueued job arguments carry only the new product's Id, so the job gets nothing else
        /// from the event.
        /// </summary>
        protected IBackgroundJobManager BackgroundJobManager { get; }
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="distributedCache"></param>
        /// <param name="backgroundJobManager"></param>
        public ProductEntityChangedEventHandler(IDistributedCache<ProductIsMustReturnedCachedItem> distributedCache,
            IBackgroundJobManager backgroundJobManager)
        {
            DistributedCache = distributedCache;
            BackgroundJobManager = backgroundJobManager;
        }
        /// <summary>
        /// 修改事件
        /// </summary>
        /// <param name="eventData"></param>
        /// <returns></returns>
        [UnitOfWork]
        public virtual async Task HandleEventAsync(EntityUpdatedEventData<Product> eventData)
        {
            // Without this removal, IsMustReturnedAsync would keep returning the value cached
            // before the product changed.
            await DistributedCache.RemoveAsync(eventData.Entity.Id.ToString()).ConfigureAwait(false);
        }
        /// <summary>
        /// 新增事件
        /// </summary>
        /// <param name="eventData"></param>
        /// <returns></returns>
        [UnitOfWork]
        public virtual async Task HandleEventAsync(EntityCreatedEventData<Product> eventData)
        {
            //产品信息新建时，创建产品库存
            await BackgroundJobManager.EnqueueAsync(new ProductStockCreateJobArgs
            { 
                ProductId = eventData.Entity.Id
            }).ConfigureAwait(false);
        }
       
    }

   

}
