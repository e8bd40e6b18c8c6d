using System;

namespace Jalrinix.SparePartManagement.ProductStocks.Etos
{
    /// <summary>
    /// 资产码及其所在库房的位置
    /// </summary>
    [Serializable]
    public class AssetStoreDescriptor
    {
        /// <summary>
        /// 资产码
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 位置；库房找不到时为空
        /// </summary>
        public string Position { get; set; }
    }
}
