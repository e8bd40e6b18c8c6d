using System;

namespace Jalrinix.SparePartManagement.Products
{
    /// <summary>
    /// 新建产品库存任务参数
    /// </summary>
    public class ProductStockCreateJobArgs
    {
        /// <summary>
        /// 产品Id
        /// </summary>
        public Guid ProductId { get; set; }
    }
}
