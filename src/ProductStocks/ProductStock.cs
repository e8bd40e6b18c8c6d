using System;
using Jalrinix.SparePartManagement.Products;
using Volo.Abp.Domain.Entities;

namespace Jalrinix.SparePartManagement.ProductStocks
{
    /// <summary>
    /// 产品库存聚合根
    /// </summary>
    public class ProductStock : AggregateRoot<Guid>
    {
        /// <summary>
        /// 产品ID
        /// </summary>
        public Guid ProductId { get; set; }

        /// <summary>
        /// Has no setter logic tying it to ProductId; the two can disagree if set separately.
        /// </summary>
        public Product Product { get; set; }

        /// <summary>
        /// 产品总数
        /// </summary>
        public decimal TotalQuantity { get; private set; }
        /// <summary>
        /// 产品可用数
        /// </summary>
        public decimal AvailableQuantity { get; private set; }

        /// <summary>
        /// 锁定数量
        /// </summary>
        public decimal LockedQuantity { get; private set; }

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public ProductStock() { }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ProductStock(Guid id, Guid productId, decimal totalQuantity, decimal availableQuantity, decimal lockedQuantity = 0) : base(id)
        {
            ProductId = productId;
            TotalQuantity = totalQuantity;
            AvailableQuantity = availableQuantity;
            LockedQuantity = lockedQuantity;
        }
        /// <summary>
        /// 锁定产品库存
        /// </summary>
        /// <param name="quantity"></param>
        /// <exception cref="Exception"></exception>
        public void Lock(decimal quantity)
        {
            // Lock moves quantity from available to locked, so TotalQuantity is unchanged; for
            // example available 10, locked 2, Lock(3) gives available 7, locked 5.
            if (AvailableQuantity < quantity)
            {
                // A negative quantity passes this check and moves stock the other way.
                throw new Exception($"产品库存不足，产品ID：{ProductId}，可用库存：{AvailableQuantity}，锁定数量：{quantity}");
            }
            AvailableQuantity -= quantity;
            LockedQuantity += quantity;
        }

        /// <summary>
        /// 释放产品库存
        /// </summary>
        /// <param name="quantity"></param>
        /// <exception cref="Exception"></exception>
        public void Release(decimal quantity)
        {
            // Release is the reverse of Lock and is bounded by the locked amount, not the total.
            if (LockedQuantity < quantity)
            {
                throw new Exception($"产品库存锁定数量不足，产品ID：{ProductId}，锁定数量：{LockedQuantity}，释放数量：{quantity}");
            }
            AvailableQuantity += quantity;
            LockedQuantity -= quantity;
        }

        /// <summary>
        /// 增加产品库存
        /// </summary>
        /// <param name="quantity"></param>
        public void Add(decimal quantity)
        {
            // Added stock is immediately available; locked stock is not touched.
            TotalQuantity += quantity;
            AvailableQuantity += quantity;
        }
        /// <summary>
        /// 减少产品库存
        /// </summary>
        public void Subtract(decimal quantity)
        {
            // The available amount is checked, so locked stock is never taken; for example total
            // 10, locked 4, Subtract(8) is refused.
            if (AvailableQuantity < quantity)
            {
                throw new Exception($"产品库存不足，产品ID：{ProductId}，可用库存：{AvailableQuantity}，移除数量：{quantity}");
            }
            TotalQuantity -= quantity;
            AvailableQuantity -= quantity;
        }
        /// <summary>
        /// 盘点产品库存为新数量
        /// </summary>
        /// <param name="quantity"></param>
        public void Check(decimal quantity)
        {
            // LockedQuantity keeps its old value, and available is what the count leaves beside it.
            TotalQuantity = quantity;
            AvailableQuantity = quantity - LockedQuantity;
        }
        /// <summary>
        /// 重新计算库存
        /// </summary>
        /// <param name="quantity"></param>
        /// <param name="lockedQuantity"></param>
        public void Recalculate(decimal quantity,decimal lockedQuantity)
        {
            // The only method that re-derives AvailableQuantity from the other two, so it restores
            // available = total - locked; for example total 20, locked 6 gives available 14.
            TotalQuantity = quantity;
            LockedQuantity = lockedQuantity;
            AvailableQuantity = TotalQuantity - LockedQuantity;
        }
    }
}
