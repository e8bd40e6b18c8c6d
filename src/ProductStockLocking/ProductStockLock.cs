/*
 * Records one lock: a quantity of a product held for a request form, kept as its own aggregate
 * with a Guid key. ProductStockLockManager inserts these and deletes them by product and form.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace Jalrinix.SparePartManagement.ProductStockLocking
{
    /// <summary>
    /// 库存锁定聚合根
    /// </summary>
    public class ProductStockLock : AggregateRoot<Guid>
    {
        public ProductStockLock() { }
        public ProductStockLock(Guid id) : base(id)
        {
        }
        /// <summary>
        /// Chains to the id constructor so the base sets the key before the product, form and
        /// quantity are filled.
        /// </summary>
        public ProductStockLock(Guid id, Guid productId, Guid requestFormId, decimal quantity) : this(id)
        {
            ProductId = productId;
            RequestFormId = requestFormId;
            Quantity = quantity;
        }
        /// <summary>
        /// 请求单ID
        /// </summary>
        public Guid RequestFormId { get; set; }
        /// <summary>
        /// 产品ID
        /// </summary>
        public Guid ProductId { get; set; }
        /// <summary>
        /// 请求数量
        /// </summary>
        public decimal Quantity { get; set; }
    }
}
