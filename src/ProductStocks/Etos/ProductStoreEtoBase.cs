using System;
using System.Collections.Generic;

namespace Jalrinix.SparePartManagement.ProductStocks.Etos
{
    /// <summary>
    /// 资产出入库的分布式事件参数
    /// </summary>
    [Serializable]
    public class ProductStoreEtoBase
    {
        public ProductStoreEtoBase()
        {
        }

        /// <summary>
        /// Copies every field of the given event data.
        /// </summary>
        public ProductStoreEtoBase(ProductStoreEtoBase source)
        {
            TenantId = source.TenantId;
            Assets = source.Assets;
            UserId = source.UserId;
            Time = source.Time;
        }

        /// <summary>
        /// 租户ID
        /// </summary>
        public Guid? TenantId { get; set; }

        /// <summary>
        /// 资产及其位置
        /// </summary>
        public List<AssetStoreDescriptor> Assets { get; set; }

        /// <summary>
        /// 操作人ID
        /// </summary>
        public Guid? UserId { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime Time { get; set; }
    }
}
