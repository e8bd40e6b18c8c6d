/*
 * Declares the async operation that produces a new storeroom code string, registered as a
 * transient dependency.
 */
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;

namespace Jalrinix.SparePartManagement.StoreRooms
{
    /// <summary>
    /// 房间编码生成器
    /// </summary>
    public interface IStoreRoomCodeGenerator : ITransientDependency
    {
        Task<string> GenerateAsync();
    }
}
