/*
 * Turns a direct scrap into its stock issue. The scrap and its items are read, and each item's SKU
 * supplies the product, room and shelf. The finished store form is then handed to the store form
 * manager to be created.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.StoreForms;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SparePartManagement.Scrap
{
    public partial class DirectScrapManager
    {
        /// <summary>
        /// Issues the scrapped quantities: one scrap store form with a line per scrap item, in
        /// Index order, taken out of the item's SKU. The auditor, else the scrap's creator, is the
        /// operator.
        /// </summary>
        private async Task CreateScrapStoreFormCore(Guid scrapId)
        {
            // GetAsync throws when no scrap has this id, so no form is built for an unknown scrap.
            var scrap = await _repository.GetAsync(x => x.Id == scrapId).ConfigureAwait(false);
            var items = (await _itemRepository.GetListAsync(x => x.DirectScrapId == scrapId).ConfigureAwait(false))
                .OrderBy(x => x.Index)
                .ToList();
            // Guid.Empty becomes the operator when the scrap has neither an auditor nor a creator.
            // The operator name stays null, and TenantId is copied from the scrap.
            var storeForm = new StoreForm(GuidGenerator.Create(),
                "报废出库单",
                await _storeFormManager.NextBatchAsync().ConfigureAwait(false),
                StoreFormType.Scrap,
                scrap.AuditedUserId ?? scrap.CreatorId ?? Guid.Empty,
                null,
                Clock.Now)
            {
                DirectScrapId = scrap.Id,
                TenantId = scrap.TenantId
            };
            foreach (var item in items)
            {
                // Room and shelf come from the SKU, not the scrap item. A missing SKU makes
                // GetAsync throw before CreateAsync saves anything.
                var sku = await _productSkuRepository.GetAsync(x => x.Id == item.ProductSkuId).ConfigureAwait(false);
                storeForm.Items.Add(new StoreFormItem(GuidGenerator.Create(),
                    storeForm.Id,
                    sku.ProductId,
                    sku.RoomId,
                    item.Num,
                    null,
                    sku.Id,
                    sku.ShelfId,
                    item.Remark));
            }
            await _storeFormManager.CreateAsync(storeForm, insert: true).ConfigureAwait(false);
        }
    }
}
