/*
 * Names inventory operations; StoreIn, StoreOut and Counting share the values of INSTORE,
 * OUT_OF_STOCK and INVENTORY, so each pair compares equal and stores as the same number.
 */
using System.ComponentModel;

namespace Jalrinix.SparePartManagement.Inventories
{
    /// <summary>
    /// 库存操作类型；StoreIn、StoreOut、Counting 是前三个的别名
    /// </summary>
    public enum InventoryOperate
    {
        [Description("入库")]
        INSTORE,

        [Description("出库")]
        OUT_OF_STOCK,

        [Description("盘点")]
        INVENTORY,

        [Description("入库")]
        StoreIn = INSTORE,

        [Description("出库")]
        StoreOut = OUT_OF_STOCK,

        [Description("盘点")]
        Counting = INVENTORY
    }
}
