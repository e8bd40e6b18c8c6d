/*
 * Material categories BIZ 0, SpareParts 1 and 医疗劳保用品 2, numbered by declaration order.
 */
using System.ComponentModel;

namespace Jalrinix.SparePartManagement.StoreRooms
{
    /// <summary>
    /// 物资种类
    /// </summary>
    public enum ProductCategoryEnum
    {
        [Description("业务物资")]
        BIZ,

        [Description("备品备件")]
        SpareParts,

        [Description("医疗劳保用品")]
        医疗劳保用品
    }
}
