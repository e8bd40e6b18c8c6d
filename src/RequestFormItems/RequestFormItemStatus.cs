/*
 * Item completion states: None 0, Part 1, Full 2. AllCompleted shares 2, so a member added after
 * it would get 3.
 */
using System.ComponentModel;

namespace Jalrinix.SparePartManagement.RequestFormItems
{
    /// <summary>
    /// 申请单明细的完成状态；AllCompleted 是 Full 的别名
    /// </summary>
    public enum RequestFormItemStatus
    {
        [Description("未完成")]
        None,

        [Description("部分完成")]
        Part,

        [Description("全部完成")]
        Full,

        [Description("全部完成")]
        AllCompleted = Full
    }
}
