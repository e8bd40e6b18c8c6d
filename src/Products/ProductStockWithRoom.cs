/*
 * Result shape that pairs a product with a storeroom and its total quantity there. RoomAreaId is
 * nullable, so a row may carry no area.
 */
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Jalrinix.SparePartManagement.StoreRooms;
using System;

namespace Jalrinix.SparePartManagement.Products
{
    public class ProductStockWithRoom
    {
        public Guid ProductId { get; set; }
        public Product Product { get; set; }
        public   Guid RoomId { get; set; }
        public StoreRoom Room { get; set; }
        public Guid? RoomAreaId { get; set; }
        public StoreRoomArea RoomArea { get; set; }
        public decimal TotalQuantity { get; set; }
    }
}
