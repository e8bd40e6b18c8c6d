/*
 * Domain service contract: GetNextNoAsync returns a no string, and UpdateToStoreRoomAsync takes an
 * area id and returns a ThreeDHouseArea.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.Domain.Services;

namespace Jalrinix.SparePartManagement.ThreeDHouse
{
    public interface IThreeDHouseAreaManager : IDomainService
    {
        Task<string> GetNextNoAsync();
       
        Task<ThreeDHouseArea> UpdateToStoreRoomAsync(Guid areaId);
    }
}
