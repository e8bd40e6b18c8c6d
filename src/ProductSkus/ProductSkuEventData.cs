using System;

namespace Jalrinix.SparePartManagement.ProductSkus
{
    /// <summary>
    /// A SKU quantity change: the quantity before and after, and the store form line behind it.
    /// </summary>
    [Serializable]
    public class ProductSkuEventData
    {
        /// <summary>
        /// 变动前数量
        /// </summary>
        public decimal BeforeNum { get; set; }

        /// <summary>
        /// 变动后数量
        /// </summary>
        public decimal AfterNum { get; set; }

        public Guid ProductId { get; set; }

        public Guid ProductSkuId { get; set; }

        public Guid StoreFormId { get; set; }

        public Guid StoreFormItemId { get; set; }
    }
}
