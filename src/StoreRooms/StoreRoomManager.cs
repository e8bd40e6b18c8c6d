/*
 * Guards deletion of store rooms by asking the store form repository whether any form uses the
 * room.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.StoreForms;
using Jalrinix.SparePartManagement.StoreRooms;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using Volo.Abp.Uow;

namespace Jalrinix.SparePartManagement.StoreRooms
{
  /// <summary>
  /// 库房管理类
  /// </summary>
  public class StoreRoomManager : DomainService, IStoreRoomManager
  {
    private readonly IStoreRoomRepository _storeRoomRepository;
    private readonly IStoreFormRepository _storeFormRepository;

    public StoreRoomManager(IStoreRoomRepository storeRoomRepository, IStoreFormRepository storeFormRepository)
    {
      _storeRoomRepository = storeRoomRepository;
      _storeFormRepository = storeFormRepository;
    }

    /// <summary>
    /// 指定库房被单据使用时不能删除
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task CheckDeletionAsync(Guid id)
    {
      // The check only reads and deletes nothing; callers must run it before deleting, since it
      // throws a business exception when a form references the room and returns quietly otherwise.
      var hasForm = await _storeFormRepository.HasRoomIdAsync(id);
      if (hasForm)
      {
        throw new BusinessException("SparePartManagement:00014");
      }
    }
  }
}
