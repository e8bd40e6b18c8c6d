/*
 * Handles each local ProductSkuEventData by storing one StoreFormProductSkuSnapshoot with a fresh
 * id. The snapshot copies the event's form, product, form item and SKU ids, and its quantities
 * before and after the change.
 */
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.StoreForms;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus;
using Volo.Abp.Guids;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.ProductSkus
{
    /// <summary>
    /// 记录SKU库存变化快照：每个库存变化事件存一条 StoreFormProductSkuSnapshoot
    /// </summary>
    public class ProductSkuSnapshootEventHandler : ILocalEventHandler<ProductSkuEventData>, ITransientDependency
    {
        private readonly IRepository<StoreFormProductSkuSnapshoot, Guid> _snapshootRepository;
        private readonly IGuidGenerator _guidGenerator;
        private readonly ICurrentTenant _currentTenant;

        public ProductSkuSnapshootEventHandler(IRepository<StoreFormProductSkuSnapshoot, Guid> snapshootRepository,
            IGuidGenerator guidGenerator, ICurrentTenant currentTenant)
        {
            _snapshootRepository = snapshootRepository;
            _guidGenerator = guidGenerator;
            _currentTenant = currentTenant;
        }

        public virtual async Task HandleEventAsync(ProductSkuEventData eventData)
        {
            // The constructor receives AfterNum ahead of BeforeNum. TenantId is the ambient
            // current tenant, not a value carried by the event. InsertAsync is called without
            // autoSave, so the row is written when the surrounding unit of work saves.
            await _snapshootRepository.InsertAsync(new StoreFormProductSkuSnapshoot(_guidGenerator.Create(),
                eventData.StoreFormId, eventData.ProductId, eventData.AfterNum, eventData.BeforeNum, eventData.StoreFormItemId)
            {
                ProductSkuId = eventData.ProductSkuId,
                TenantId = _currentTenant.Id
            }).ConfigureAwait(false);
        }
    }
}
