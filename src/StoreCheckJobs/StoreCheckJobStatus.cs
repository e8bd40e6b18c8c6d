/*
 * Job states: Running 0, Auditing 1. 已提交 repeats 1, so Completed, declared after it, gets 2 and
 * Cancel gets 3.
 */
using System.ComponentModel;

namespace Jalrinix.SparePartManagement.StoreCheckJobs
{
    /// <summary>
    /// 盘点任务状态；新任务为 Running，已提交 是 Auditing 的别名
    /// </summary>
    public enum StoreCheckJobStatus
    {
        [Description("进行中")]
        Running,

        [Description("已提交")]
        Auditing,

        [Description("已提交")]
        已提交 = Auditing,

        [Description("已完成")]
        Completed,

        [Description("已撤销")]
        Cancel
    }
}
