/*
 * Stock-out distributed-event payload with the same shape as ProductInStoreEto; only its type
 * tells the two directions apart.
 */
using System;

namespace Jalrinix.SparePartManagement.ProductStocks.Etos
{
    /// <summary>
    /// 资产出库的分布式事件参数
    /// </summary>
    [Serializable]
    public class ProductOutStoreEto : ProductStoreEtoBase
    {
        public ProductOutStoreEto()
        {
        }

        public ProductOutStoreEto(ProductStoreEtoBase source)
            : base(source)
        {
        }
    }
}
