/*
 * Contract for seeding store room data, optionally for one tenant; tenantId defaults to null.
 */
using Volo.Abp.DependencyInjection;

namespace Jalrinix.SparePartManagement.StoreRooms;

public interface IStoreRoomDataSeeder : ITransientDependency
{
    Task SeedAsync(Guid? tenantId = null);
}
