/*
 * Extends the navigation-property product view with in and out counts, a current total and a list
 * of related forms, and tests whether a sort string names one of those count fields. The copy
 * constructor takes the product and its linked entities from an existing view.
 */
using Jalrinix.SparePartManagement.Products;
using Jalrinix.SparePartManagement.StoreForms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalrinix.SparePartManagement.Products
{
    /// <summary>
    /// 扩展属性的产品实体
    /// </summary>
    public class ProductWithForms : ProductWithNavigationProperties
    {
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public ProductWithForms()
        {

        }
        /// <summary>
        /// 基于ProductWithNavigationProperties对象构建ProductWithForms
        /// </summary>
        /// <param name="obj"></param>
        public ProductWithForms(ProductWithNavigationProperties obj)
        {
            // StockWithRooms is not copied and stays the empty list the base constructor made; the
            // count fields and FormItems stay null.
            Product = obj.Product;
            this.Supplier = obj.Supplier;
            this.ProductCategory = obj.ProductCategory;
            this.ProductFactory = obj.ProductFactory;
            this.Stock = obj.Stock;
        }
        /// <summary>
        /// 入库总数
        /// </summary>
        public decimal? InStoreCount { get; set; }
        /// <summary>
        /// 出库总数
        /// </summary>
        public decimal? OutStoreCount { get; set; }
        /// <summary>
        /// 当前库存数量（需要实时重新计算）
        /// </summary>
        public decimal? TotalCount { get; set; }
        /// <summary>
        /// 来往单据列表
        /// </summary>
        public List<StoreFormWithProductSnapshoot> FormItems { get; set; }
        /// <summary>
        /// 判断是否是出入库统计字段的排序
        /// </summary>
        /// <param name="sorting"></param>
        /// <returns></returns>
        public static bool IsCountFieldSorting(string sorting)
        {
            // Null, empty or whitespace sorting counts as no count-field sort.
            if (sorting.IsNullOrWhiteSpace())
            {
                return false;
            }
            // Both sides are lowercased and matched as substrings, so "totalcount desc" or
            // "InStoreCount ASC" return true.
            if (sorting.ToLower().Contains("InStoreCount".ToLower())
                || sorting.ToLower().Contains("OutStoreCount".ToLower())
                || sorting.ToLower().Contains("TotalCount".ToLower()))
            {
                return true;
            }
            return false;
        }
    }
}
