/*
 * Count-form states numbered 0 to 4. Pass, Stop and Closed reuse 2, 3 and 4, so either name parses
 * to the same value, and ToString may give either name. A member added after Closed would get 5.
 */
using System.ComponentModel;

namespace Jalrinix.SparePartManagement.StoreCheckForms
{
    /// <summary>
    /// 盘点单状态；Pass、Stop、Closed 是 已审批、不通过、已取消 的别名
    /// </summary>
    public enum StoreCheckFormStatus
    {
        [Description("待提交")]
        待提交,

        [Description("审批中")]
        审批中,

        [Description("已审批")]
        已审批,

        [Description("不通过")]
        不通过,

        [Description("已取消")]
        已取消,

        [Description("已审批")]
        Pass = 已审批,

        [Description("不通过")]
        Stop = 不通过,

        [Description("已取消")]
        Closed = 已取消
    }
}
