/*
 * For each product, keeps a running CodeCount and a collection of ProductCodeItem rows, each
 * holding one code string linked back by ProductCodeId. Both constructors create an empty Items
 * collection, so Items is never null on a constructed instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using Jalrinix.SparePartManagement.ProductFactories;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.ProductCoding
{
    public class ProductCode : FullAuditedAggregateRoot<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }
        public Guid ProductId { get; set; }
        /// <summary>
        /// 入库数量统计
        /// </summary>

        public int CodeCount { set; get; } = 0;  

        /// <summary>
        /// Adds to the running total and returns this for chaining; a negative count lowers it, so
        /// 10 plus -3 gives 7.
        /// </summary>
        public virtual ProductCode AddCodeCount(int count)
        {
            CodeCount += count;
            return this;
        }

        /// <summary>
        /// Private setter: code adds items to this collection rather than replacing it.
        /// </summary>
        public ICollection<ProductCodeItem> Items { get; private set; }

        private ProductCode()
        {
            Items = new Collection<ProductCodeItem>();
        }

        public ProductCode(Guid id, Guid productId, Guid? tenantId = null)
            : base(id)
        {
            TenantId = tenantId;
            ProductId = productId;
            Items = new Collection<ProductCodeItem>();
        }
    }
    /// <summary>
    /// 产品编码表
    /// </summary>
    public class ProductCodeItem: Volo.Abp.Domain.Entities.Auditing.AuditedEntity<Guid>
    {
        /// <summary>
        /// 对应产品表
        /// </summary>
        public Guid ProductCodeId { get; set; }
        /// <summary>
        /// 设备序列号
        /// </summary>
        [StringLength(512)]
        public string Code { get; set; }

        private ProductCodeItem()
        {
        }

        /// <summary>
        /// Sets only the parent id and the code; the 512-character limit on Code is declared by
        /// attribute and not checked here.
        /// </summary>
        public ProductCodeItem(Guid id,Guid productCodeId, string code)
            : base(id)
        {
            ProductCodeId = productCodeId;
            Code = code;
        }
    }
}
