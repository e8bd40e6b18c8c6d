/*
 * Plan kinds: Single 0 and OnTime 1. OneTime is another name for Single (0), not for OnTime.
 */
using System.ComponentModel;

namespace Jalrinix.SparePartManagement.StoreChecks
{
    /// <summary>
    /// 盘点计划类型；OneTime 是 Single 的别名
    /// </summary>
    public enum StoreCheckPlanType
    {
        [Description("单次")]
        Single,

        [Description("周期")]
        OnTime,

        [Description("单次")]
        OneTime = Single
    }
}
