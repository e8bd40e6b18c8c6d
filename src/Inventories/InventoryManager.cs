/*
 * Writes inventory records through the repository. CreateAsync builds and inserts one record for
 * the current tenant. CreateBalanceAsync derives the quantity from the product's SKUs and then
 * calls CreateAsync. CancelAsync marks the cancellable records of a batch invalid.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.ProductSkus;
using Volo.Abp.Domain.Services;

namespace Jalrinix.SparePartManagement.Inventories
{
    public class InventoryManager : DomainService, IInventoryManager
    {
        private readonly IInventoryRepository _inventoryRepository;
        private readonly IProductSkuRepository _productSkuRepository;

        public InventoryManager(IInventoryRepository inventoryRepository,
            IProductSkuRepository productSkuRepository)
        {
            _inventoryRepository = inventoryRepository;
            _productSkuRepository = productSkuRepository;
        }
        /// <summary>
        /// 根据批次、产品Id作废操作
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="batch"></param>
        /// <param name="productId"></param>
        /// <returns></returns>
        public async Task CancelAsync(Guid userId, string batch, Guid? productId)
        {
            // Loads every record of the batch, whatever its product or operation; the filtering
            // happens in memory below. An unknown batch gives an empty list, and nothing changes.
            var list = await _inventoryRepository.GetListAsync(x => x.Batch == batch).ConfigureAwait(false);

            foreach (var item in list)
            { 
                if (item.IsCanBeCanceled())
                {
                    // A null productId cancels the cancellable records of all products in the
                    // batch; otherwise only those of the matching product are cancelled.
                    if ((!productId.HasValue) || (productId.Value == item.ProductId))
                    { 
                        // Each record gets the same user but its own Clock.Now reading, and
                        // records are updated one by one.
                        item.Cancel(userId, Clock.Now);
                        await _inventoryRepository.UpdateAsync(item).ConfigureAwait(false);
                    }
                }
            }
        }

        public async Task<Inventory> CreateAsync(string batch, Guid productId, InventoryOperate operateType, decimal num, Guid operatorId, string operatorName, DateTime operationTime, bool isAccounOf = false)
        {
            // The tenant comes from CurrentTenant, not from the caller.
            var inventory = new Inventory(GuidGenerator.Create(), productId, operateType, num, batch, isAccounOf, operatorName, operatorId, operationTime, CurrentTenant.Id);
            return await _inventoryRepository.InsertAsync(inventory).ConfigureAwait(false);
        }

        public async Task<Inventory> CreateBalanceAsync(string batch, Guid productId, Guid operatorId, string operatorName, DateTime operationTime)
        {
            var queryable = await _productSkuRepository.GetQueryableAsync().ConfigureAwait(false);
            // The quantity is the sum of Num over all SKUs of the product. For example, SKUs
            // holding 3 and 4.5 give a balance record of 7.5, stored as INVENTORY with isAccounOf
            // set to true.
            var total = await AsyncExecuter.SumAsync(queryable.Where(x => x.ProductId == productId).Select(x => x.Num)).ConfigureAwait(false);
            return await CreateAsync(batch, productId, InventoryOperate.INVENTORY, total, operatorId, operatorName, operationTime, true).ConfigureAwait(false);
        }
    }
}
