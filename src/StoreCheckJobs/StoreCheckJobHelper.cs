/*
 * Builds the fixed job title text from a plan name and a room name.
 */
namespace Jalrinix.SparePartManagement.StoreCheckJobs
{
    public class StoreCheckJobHelper
    {
        public static string GenerateTitle(string planName, string roomName)
        {
            return "盘点计划:【" + planName + "】对应库房【" + roomName + "】任务";
        }
    }
}
