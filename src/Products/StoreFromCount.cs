/*
 * Holds nullable in, out and total counts for a product and offers the same sort-field test as
 * ProductWithForms.
 */
using System;

namespace Jalrinix.SparePartManagement.Products
{
    /// <summary>
    /// 产品的出入库统计数
    /// </summary>
    public class StoreFromCount
    {
        /// <summary>
        /// 入库数
        /// </summary>
        public decimal? InStoreCount { get; set; }
        /// <summary>
        /// 出库数
        /// </summary>
        public decimal? OutStoreCount { get; set; }
        /// <summary>
        /// 总数
        /// </summary>
        public decimal? TotalCount { get; set; }
        /// <summary>
        /// 判断是否是出入库统计字段排序
        /// </summary>
        /// <param name="sorting"></param>
        /// <returns></returns>
        public static bool IsCountFieldSorting(string sorting)
        {
            if (sorting.IsNullOrWhiteSpace())
            {
                return false;
            }
            // Case-insensitive substring match: "OutStoreCount DESC" returns true, while a sort on
            // any other field returns false.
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
