/*
 * Stock-in distributed-event payload. It adds no members, and its second constructor hands source
 * to ProductStoreEtoBase.
 */
using System;

namespace Jalrinix.SparePartManagement.ProductStocks.Etos
{
    /// <summary>
    /// 资产入库的分布式事件参数
    /// </summary>
    [Serializable]
    public class ProductInStoreEto : ProductStoreEtoBase
    {
        public ProductInStoreEto()
        {
        }

        public ProductInStoreEto(ProductStoreEtoBase source)
            : base(source)
        {
        }
    }
}
