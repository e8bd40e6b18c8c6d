/*
 * Holds the total quantity of one product in a storeroom for a tenant, optionally narrowed to a
 * room area. After construction the quantity can only change through SetTotalQuantity. That method
 * also queues a local event carrying the room, area, product and new total, so listeners hear of
 * each change. The constructor sets the starting quantity without raising that event.
 */
using System;
using Volo.Abp.Domain.Entities.Auditing;

namespace Jalrinix.SparePartManagement.RoomStocks
{
    /// <summary>
    /// 库存明细（物品在库房或货柜的总库存）
    /// </summary>
    public class RoomStock : AuditedAggregateRoot<Guid>, Volo.Abp.MultiTenancy.IMultiTenant
    {
        private RoomStock()
        {
        }

        public RoomStock(Guid id, Guid roomId, Guid? productId = null, Guid? roomAreaId = null, decimal totalQuantity = 0, Guid? tenantId = null
        )
            : base(id)
        {
            RoomId = roomId;
            ProductId = productId;
            RoomAreaId = roomAreaId;
            TotalQuantity = totalQuantity;
            TenantId = tenantId;
        }

        /// <summary>
        /// 库房
        /// </summary>
        public Guid RoomId { get; set; }

        /// <summary>
        /// 备件id
        /// </summary>
        public Guid? ProductId { get; set; }

        /// <summary>
        /// 库区
        /// </summary>
        public Guid? RoomAreaId { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal TotalQuantity { get; private set; }


        /// <summary>
        /// The event is added after the assignment, so it carries the new value. A call that
        /// repeats the current value still raises an event.
        /// </summary>
        public void SetTotalQuantity(decimal totalQuantity)
        {
            TotalQuantity = totalQuantity;
            AddLocalEvent(new RoomStockChangedEventData(RoomId, RoomAreaId, ProductId, TotalQuantity));
        }

        public Guid? TenantId { get; set; }
    }
}
