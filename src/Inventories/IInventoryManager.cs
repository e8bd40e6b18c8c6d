/*
 * Contract for writing inventory records: a balance record built from current stock, a plain
 * record of a given operation and quantity, and cancellation of the records of one batch, which
 * can be narrowed to one product.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.Domain.Services;

namespace Jalrinix.SparePartManagement.Inventories
{
    public interface IInventoryManager : IDomainService
    {
        Task<Inventory> CreateBalanceAsync(string batch, Guid productId, Guid operatorId, string operatorName, DateTime operationTime);

        Task<Inventory> CreateAsync(string batch, Guid productId, InventoryOperate operateType, decimal num, Guid operatorId, string operatorName, DateTime operationTime, bool isAccounOf = false);
        /// <summary>
        /// 根据批次、产品Id作废操作
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="batch"></param>
        /// <param name="productId"></param>
        /// <returns></returns>
        Task CancelAsync(Guid userId, string batch, Guid? productId);
    }
}
