using System;
using Volo.Abp.EventBus;

namespace Jalrinix.SparePartManagement.ProductStocks.Etos
{
    /// <summary>
    /// 重新计算库存的分布式事件参数
    /// </summary>
    [EventName("ProductStockRecalculateEventData")]
    public class ProductStockRecalculateEventData
    {
        /// <summary>
        /// 租户ID
        /// </summary>
        public Guid? TenantId { get; set; }
        /// <summary>
        /// 产品ID
        /// </summary>
        public Guid ProductId { get; set; }
    }
}
