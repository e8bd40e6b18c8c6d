/*
 * What a request form is linked to: nothing (None, 0) or a work order (WorkOrder, 1).
 */
using System.ComponentModel;

namespace Jalrinix.SparePartManagement.RequestForms
{
    /// <summary>
    /// 申请单关联的业务类型
    /// </summary>
    public enum RequestFormBusinessType
    {
        [Description("无")]
        None,

        [Description("工单")]
        WorkOrder
    }
}
