/*
 * Domain service contract with a single check, run on a store room id before deletion.
 */
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;

namespace Jalrinix.SparePartManagement.StoreRooms;

public interface IStoreRoomManager : IDomainService, ITransientDependency
{
    Task CheckDeletionAsync(Guid id);
}
