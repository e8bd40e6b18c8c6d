using Jalrinix.SparePartManagement.ProductCategories;
using Jalrinix.SparePartManagement.ProductFactories;
using Jalrinix.SparePartManagement.ProductStocks;
using Jalrinix.SparePartManagement.Suppliers;
using System.Collections.Generic;

namespace Jalrinix.SparePartManagement.Products
{
    /// <summary>
    /// 扩展属性的产品实体
    /// </summary>
    public class ProductWithDetails
    {
        /// <summary>
        /// 产品对象
        /// </summary>
        public Product Product { get; set; }
        /// <summary>
        /// 产品类型对象
        /// </summary>
        public ProductCategory ProductCategory { get; set; }
        /// <summary>
        /// 生产厂家对象
        /// </summary>
        public ProductFactory ProductFactory { get; set; }
        /// <summary>
        /// 供应商对象
        /// </summary>
        public Supplier Supplier { get; set; }
        /// <summary>
        /// 库存对象
        /// </summary>
        public ProductStock Stock { get; set; }
        /// <summary>
        /// 出入库统计信息
        /// </summary>
        public StoreFromCount StoreFromCount { get; set; }
        /// <summary>
        /// 所在库房对象列表
        /// </summary>
        public List<ProductStockWithRoom> StockWithRooms { get; set; } = new List<ProductStockWithRoom>();
        /// <summary>
        /// 所在库产库对象列表
        /// </summary>
        public List<ProductStockWithRoom> StockWithRoomAreas { get; set; } = new List<ProductStockWithRoom>();
    }
}
