using Jalrinix.SparePartManagement.ProductStocks;

namespace Jalrinix.SparePartManagement.Products
{
    /// <summary>
    /// 产品及其库存的组合数据
    /// </summary>
    public class ProductWithStock
    {
        /// <summary>
        /// 产品信息
        /// </summary>
        public Product Product { get; set; }
        /// <summary>
        /// 产品库存信息
        /// </summary>
        public ProductStock Stock { get; set; }
        /// <summary>
        /// 构造一个<see cref="ProductWithStock"/>对象
        /// </summary>
        /// <param name="product"></param>
        /// <param name="stock"></param>
        public ProductWithStock(Product product, ProductStock stock)
        {
            // Neither argument is checked, so a null product or stock is kept as given.
            Product = product;

            Stock = stock;
        }

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public ProductWithStock()
        {
        }
    }
}
