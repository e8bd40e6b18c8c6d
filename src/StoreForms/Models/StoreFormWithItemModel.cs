/*
 * Pairs a StoreForm with a StoreFormItem in one object, as a combined result row.
 */
using Jalrinix.SparePartManagement.StoreForms;

namespace Jalrinix.SparePartManagement.StoreForms.Models
{
    /// <summary>
    /// 出入库库单及子项
    /// </summary>
    public class StoreFormWithItemModel
    {
        public StoreForm StoreForm { set; get; }
        public StoreFormItem StoreFormItem { set; get; }
    }
}
