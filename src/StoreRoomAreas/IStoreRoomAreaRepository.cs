/*
 * Repository contract for store room areas. It extends ITreeRepository rather than IRepository and
 * takes parentId as a filter. Besides list and count queries with shared filters, it finds an area
 * by area code, which may return null, and lists the areas of one room.
 */
using Jalrinix.Abp.Trees;
using Jalrinix.SparePartManagement.StoreRooms;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SparePartManagement.StoreRoomAreas;

public interface IStoreRoomAreaRepository : ITreeRepository<StoreRoomArea>
{
    Task<StoreRoomArea?> FindByAreaCodeAsync(string areaCode);
    Task<List<StoreRoomArea>> GetListByRoomIdAsync(Guid roomId);
    /// <summary>
    /// categoryIds is a list, so one call can filter by several categories.
    /// </summary>
    Task<List<StoreRoomArea>> GetListAsync(
        string? filterText = null,
        Guid? roomId = null,
        string? areaName = null,
        string? spell = null,
        Guid? parentId = null,
        List<Guid>? categoryIds = null,
        string? sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the list's filters without sorting or paging.
    /// </summary>
    Task<long> GetCountAsync(
        string? filterText = null,
        Guid? roomId = null,
        string? areaName = null,
        string? spell = null,
        Guid? parentId = null,
        List<Guid>? categoryIds = null, 
        CancellationToken cancellationToken = default);
}
