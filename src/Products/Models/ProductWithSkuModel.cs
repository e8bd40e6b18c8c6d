using Jalrinix.SparePartManagement.ProductCategories;
using Jalrinix.SparePartManagement.ProductFactories;
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.ProductStocks;
using Jalrinix.SparePartManagement.Suppliers;

namespace Jalrinix.SparePartManagement.Products.Models
{
    /// <summary>
    /// 带产SKU和产品所有属性的产品实体
    /// </summary>
    public class ProductWithSkuModel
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
        /// 产品SKU对象
        /// </summary>
        public ProductSku ProductSku { get; set; }
    }
}
