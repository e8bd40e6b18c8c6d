using System;
using Volo.Abp.Domain.Entities.Auditing;

namespace Jalrinix.SparePartManagement.Scrap
{    /// <summary>
     /// 直接报废记录
     /// </summary>
    public class DirectScrapItem : FullAuditedEntity<Guid>, Volo.Abp.MultiTenancy.IMultiTenant
    {
        /// <summary>
        /// 直接报废记录
        /// </summary>
        /// <param name="id"></param>
        public DirectScrapItem(Guid id)
        : base(id)
        {
        }


        /// <summary>
        /// Used by the persistence layer to materialize rows.
        /// </summary>
        private DirectScrapItem()
        {
        }


        /// <summary>
        /// 直接报废记录
        /// </summary>
        public Guid DirectScrapId { get; set; }


        /// <summary>
        /// 物品sku
        /// </summary>
        public Guid ProductSkuId { get; set; }


        /// <summary>
        /// 申请数量
        /// </summary>
        public decimal Num { get; set; }



        /// <summary>
        /// 租户id
        /// </summary>
        public Guid? TenantId { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// No relation between Money and Num is enforced here.
        /// </summary>
        public decimal Money { get; set; }

        /// <summary>
        /// Position of the line within its scrap record.
        /// </summary>
        public int Index { get; set; }
    }
}
