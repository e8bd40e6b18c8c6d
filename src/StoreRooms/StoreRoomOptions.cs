/*
 * Holds storeroom code settings: by default, prefix "S" then digits zero-padded to at least two,
 * e.g. "S05".
 */
namespace Jalrinix.SparePartManagement.StoreRooms
{
    public class StoreRoomOptions
    {
        /// <summary>
        /// 房间编码前缀
        /// </summary>
        public string RoomCodePrdfix { get; set; } = "S";
        /// <summary>
        /// 房间编码数字总位数
        /// </summary>
        public int RoomCodeLength { get; set; } = 2;
    }
}
