/*
 * Request form states numbered 0 to 5 in declaration order, Ready through Completed. Moving or
 * inserting a member renumbers every member after it.
 */
using System.ComponentModel;

namespace Jalrinix.SparePartManagement.RequestForms
{
    /// <summary>
    /// 申请单状态
    /// </summary>
    public enum RequestFormState
    {
        [Description("待审核")]
        Ready,

        [Description("已审核")]
        Reviewed,

        [Description("审核不通过")]
        NoPass,

        [Description("已取消")]
        Cancelled,

        [Description("待出入库")]
        AddedToStock,

        [Description("已完成")]
        Completed
    }
}
