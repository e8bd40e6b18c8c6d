using Jalrinix.SparePartManagement.ProductCategories;
using Jalrinix.SparePartManagement.ProductFactories;
using Jalrinix.SparePartManagement.ProductStocks;
using Jalrinix.SparePartManagement.Suppliers;
using System.Collections.Generic;

namespace Jalrinix.SparePartManagement.Products
{
    /// <summary>
    /// 带导航属性的产品实体
    /// </summary>
    public class ProductWithNavigationProperties
    {
        /// <summary>
        /// 产品对象
        /// </summary>
        public Product Product { get; set; }
        /// <summary>
        /// 供应商对象
        /// </summary>
        public Supplier Supplier { get; set; }
        /// <summary>
        /// 产品类型对象
        /// </summary>
        public ProductCategory ProductCategory { get; set; }
        /// <summary>
        /// 产品厂家对象
        /// </summary>
        public ProductFactory ProductFactory { get; set; }
        /// <summary>
        /// 产品库存对象
        /// </summary>
        public ProductStock Stock { get; set; }
        /// <summary>
        /// 所在库房对象列表
        /// </summary>
        public List<ProductStockWithRoom> StockWithRooms { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ProductWithNavigationProperties()
        {
            // Starts as an empty list so callers can add rooms without a null check; a subclass
            // constructor that does not replace it also keeps this list.
            StockWithRooms = new List<ProductStockWithRoom>();
        }
    }
}
