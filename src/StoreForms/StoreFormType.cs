/*
 * Twelve stock-movement kinds, numbered 0 to 11 in declaration order, with English and Chinese
 * names mixed. StoreFormTypeExtensions puts each member into exactly one of the in, out or check
 * groups, so a new member must be added there too.
 */
using System.ComponentModel;

namespace Jalrinix.SparePartManagement.StoreForms
{
    /// <summary>
    /// 出入库类型
    /// </summary>
    public enum StoreFormType
    {
        [Description("入库")]
        InStore,

        [Description("领用出库")]
        Take,

        [Description("直接领用")]
        TakeDirect,

        [Description("归还入库")]
        Return,

        [Description("移库出库")]
        MoveStoreToOut,

        [Description("移库入库")]
        MoveStoreToIn,

        [Description("转储出库")]
        转储出库,

        [Description("转储入库")]
        转储入库,

        [Description("维修出库")]
        维修出库,

        [Description("维修入库")]
        维修入库,

        [Description("盘点")]
        Check,

        [Description("报废出库")]
        Scrap
    }
}
