/*
 * Two priority levels, Normal 0 and Urgent 1, numbered implicitly by declaration order.
 */
using System.ComponentModel;

namespace Jalrinix.SparePartManagement.RequestForms
{
    /// <summary>
    /// 单据优先级
    /// </summary>
    public enum RequestFormPriority
    {
        [Description("普通")]
        Normal,

        [Description("紧急")]
        Urgent
    }
}
