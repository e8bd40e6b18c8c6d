/*
 * Plan states Pendding 0, Runing 1, Stop 2 and Completed 3, numbered implicitly in declaration
 * order.
 */
using System.ComponentModel;

namespace Jalrinix.SparePartManagement.StoreChecks
{
    /// <summary>
    /// 盘点计划状态
    /// </summary>
    public enum StoreCheckPlanStatus
    {
        [Description("待发布")]
        Pendding,

        [Description("进行中")]
        Runing,

        [Description("已暂停")]
        Stop,

        [Description("已完成")]
        Completed
    }
}
