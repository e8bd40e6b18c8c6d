/*
 * Lists the kinds of record a business link can point at, each tagged with a Chinese display text
 * through DescriptionAttribute; None is the zero value.
 */
using System.ComponentModel;

namespace Jalrinix.SparePartManagement.BusinessLinking
{
    /// <summary>
    /// 业务关联的记录类型
    /// </summary>
    public enum BusinessLinkBusinessType
    {
        [Description("无")]
        None,

        [Description("出入库单")]
        StoreForm,

        [Description("申请单")]
        RequestForm,

        [Description("盘点计划")]
        StoreCheckPlan,

        [Description("盘点任务")]
        StoreCheckJob,

        [Description("工单")]
        WorkOrder
    }
}
