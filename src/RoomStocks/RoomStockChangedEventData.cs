/*
 * A serializable payload holding a room id, an optional area id, an optional product id and a
 * decimal total quantity. The public constructor sets all four values.
 */
using System;

namespace Jalrinix.SparePartManagement.RoomStocks
{
    [Serializable]
    public class RoomStockChangedEventData
    {
        private RoomStockChangedEventData()
        {
        }

        public RoomStockChangedEventData(
            Guid roomId,
            Guid? roomAreaId,
            Guid? productId,
            decimal totalQuantity)
        {
            RoomId = roomId;
            RoomAreaId = roomAreaId;
            ProductId = productId;
            TotalQuantity = totalQuantity;
        }

        public Guid RoomId { get; set; }

        public Guid? ProductId { get; set; }

        public Guid? RoomAreaId { get; set; }

        public decimal TotalQuantity { get; set; }
    }
}
