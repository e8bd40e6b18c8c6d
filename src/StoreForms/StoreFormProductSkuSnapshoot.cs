/*
 * Audited, multi-tenant record of a product quantity before and after a store form item is
 * applied, linked to the form, the item and the product. DiffValue is computed from the two stored
 * quantities and is not mapped to a column. SetCreationTime lets callers overwrite the inherited
 * audit creation time.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.StoreForms
{
    /// <summary>
    /// 出入库快照信息
    /// </summary>
    public class StoreFormProductSkuSnapshoot : FullAuditedEntity<Guid>, IMultiTenant
    {
        public StoreFormProductSkuSnapshoot()
        {

        }
        /// <summary>
        /// ProductSkuId and TenantId are not among the parameters, so they stay at Guid.Empty and
        /// null unless set afterwards.
        /// </summary>
        public StoreFormProductSkuSnapshoot(Guid id, Guid storeFormId, Guid productId, decimal afterNum, decimal beforeNum, Guid storeFormItemId) :
            base(id)
        {
            StoreFormId = storeFormId;
            ProductId = productId;
            AfterNum = afterNum;
            BeforeNum = beforeNum;
            StoreFormItemId = storeFormItemId;
        }

        /// <summary>
        /// 库房出入库单子项Id
        /// </summary>
        public Guid StoreFormItemId { set; get; }
        /// <summary>
        /// 库房出入库单Id
        /// </summary>
        public Guid StoreFormId { get; set; }
        /// <summary>
        /// 备件Id
        /// </summary>
        public Guid ProductId { get; set; }
        /// <summary>
        /// 规格Id
        /// </summary>
        public Guid ProductSkuId { get; set; }
        /// <summary>
        /// 变动后数量
        /// </summary>
        public decimal AfterNum { get; set; }
        /// <summary>
        /// 变动前数量
        /// </summary>
        public decimal BeforeNum { get; set; }
        /// <summary>
        /// 差异值=变动后数量-变动前数量
        /// </summary>
        [NotMapped]
        public decimal DiffValue
        {
            get
            {
                // Positive means an increase; for example, BeforeNum 10 and AfterNum 7 give -3.
                return AfterNum - BeforeNum;
            }
        }
        public Guid? TenantId { get; set; }

        /// <summary>
        /// Overwrites the inherited audit CreationTime with the given value.
        /// </summary>
        public void SetCreationTime(DateTime dateTime)
        {
            CreationTime = dateTime;
        }
    }
}
