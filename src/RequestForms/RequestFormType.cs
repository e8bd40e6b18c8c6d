/*
 * The four request kinds are Take 0, MoveStore 1, ReturnAndCountIt 2 and ReturnAndBad 3, numbered
 * by declaration order.
 */
using System.ComponentModel;

namespace Jalrinix.SparePartManagement.RequestForms
{
    /// <summary>
    /// 申请单类型
    /// </summary>
    public enum RequestFormType
    {
        [Description("领用申请")]
        Take,

        [Description("移库申请")]
        MoveStore,

        [Description("归还入库申请")]
        ReturnAndCountIt,

        [Description("归还报废申请")]
        ReturnAndBad
    }
}
