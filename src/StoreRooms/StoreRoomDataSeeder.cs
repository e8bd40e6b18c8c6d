/*
 * Ensures each tenant has a default store room: within the given tenant it looks for a room named
 * StoreRoom.DefaultStoreRoomName and inserts one only when none is found, so running it again adds
 * nothing.
 */
using System;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Guids;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;

namespace Jalrinix.SparePartManagement.StoreRooms
{
  /// <summary>
  /// 默认数据处理
  /// </summary>
  public class StoreRoomDataSeeder : IStoreRoomDataSeeder, ITransientDependency
  {
    private readonly IStoreRoomRepository _storeRoomRepository;
    private readonly IStoreRoomAreaRepository _storeRoomAreaRepository;

    protected IGuidGenerator GuidGenerator { get; private set; }
    protected ICurrentTenant CurrentTenant { get; private set; }

    public StoreRoomDataSeeder(
        IGuidGenerator guidGenerator,
        ICurrentTenant tenant,
        IStoreRoomRepository storeRoomRepository,
        IStoreRoomAreaRepository storeRoomAreaRepository
    )
    {
      GuidGenerator = guidGenerator;
      CurrentTenant = tenant;
      _storeRoomRepository = storeRoomRepository;
      _storeRoomAreaRepository = storeRoomAreaRepository;
    }

    /// <summary>
    /// The method is virtual so the unit-of-work attribute can be applied by interception, making
    /// the lookup and the insert one unit.
    /// </summary>
    [UnitOfWork]
    public virtual async Task SeedAsync(Guid? tenantId = null)
    {
      // Switching the current tenant makes both the repository query and the new room's TenantId
      // apply to that tenant; a null id targets the host.
      using (CurrentTenant.Change(tenantId))
      {
        var isExist = await _storeRoomRepository.FindAsync(x => x.Name == StoreRoom.DefaultStoreRoomName);
        if (isExist == null)
        {
          var entity = new StoreRoom(
            GuidGenerator.Create(),
            StoreRoom.DefaultStoreRoomName,
            "MoRenKuFang",
            true,
            StoreRoom.DefaultStoreRoomName);
          await _storeRoomRepository.InsertAsync(entity);
        }
      }
    }
  }
}
