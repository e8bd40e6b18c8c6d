/*
 * Warranty period units, with NonWarranty (0) meaning no warranty. Values are implicit, so
 * inserting a member shifts every later number.
 */
using System.ComponentModel;

namespace Jalrinix.SparePartManagement.Products
{
    /// <summary>
    /// 质保期类型
    /// </summary>
    public enum WarrantyTypes
    {
        [Description("无质保")]
        NonWarranty,

        [Description("天")]
        Day,

        [Description("周")]
        Week,

        [Description("月")]
        Month,

        [Description("年")]
        Year
    }
}
