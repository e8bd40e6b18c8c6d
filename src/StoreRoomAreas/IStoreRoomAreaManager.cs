/*
 * Domain service contract for store room areas: building an area's full name, checking whether it
 * is empty, checking a category against an area, and checking an area before deletion.
 */
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;

namespace Jalrinix.SparePartManagement.StoreRoomAreas;

public interface IStoreRoomAreaManager : IDomainService, ITransientDependency
{
    Task<string> GetFullNameAsync(StoreRoomArea entity);
    Task<bool> IsEmptyAsync(Guid id);
    Task CheckCategoryAsync(Guid storeRoomAreaId, Guid categoryId);

    Task CheckDeletionAsync(Guid id);
}
