using System;

namespace Jalrinix.SparePartManagement.Products
{
    /// <summary>
    /// 产品的库存数量统计
    /// </summary>
    public class ProductStoreData
    {
        /// <summary>
        /// 入库总数
        /// </summary>
        public decimal InStoreCount { get; set; }
        /// <summary>
        /// 出库总数
        /// </summary>
        public decimal OutStoreCount { get; set; }
        /// <summary>
        /// 当前库存总数
        /// </summary>
        public decimal TotalCount { get; set; }
        /// <summary>
        /// 产品ID
        /// </summary>
        public Guid ProductId { get; set; }
    }
}
