/*
 * Bin location states Normal 0 and Disabled 1, numbered implicitly.
 */
using System.ComponentModel;

namespace Jalrinix.SparePartManagement.ThreeDHouse
{
    /// <summary>
    /// 库位状态
    /// </summary>
    public enum ThreeDHouseBinState
    {
        [Description("正常")]
        Normal,

        [Description("停用")]
        Disabled
    }
}
