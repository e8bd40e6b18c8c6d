/*
 * Domain checks and naming helpers for storage locations. It verifies that a product category may
 * be stored at a location, blocks deletion of locations that still have child locations or product
 * SKUs, builds slash-separated path names by walking parent links with one repository lookup per
 * level, and reports whether the SKU quantities at a location add up to nothing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.ProductCategories;
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.StoreRooms;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using Volo.Abp.Uow;

namespace Jalrinix.SparePartManagement.StoreRoomAreas
{
  /// <summary>
  /// 库位管理类
  /// </summary>
  public class StoreRoomAreaManager : DomainService, IStoreRoomAreaManager
  {
    private readonly IStoreRoomAreaRepository _storeRoomAreaRepository;
    private readonly IProductSkuRepository _productSkuRepository;
    private readonly IProductCategoryRepository _productCategoryRepository;
    public StoreRoomAreaManager(
      IStoreRoomAreaRepository storeRoomAreaRepository,
      IProductSkuRepository productSkuRepository,
      IProductCategoryRepository productCategoryRepository
      )
    {
      _storeRoomAreaRepository = storeRoomAreaRepository;
      _productSkuRepository = productSkuRepository;
      _productCategoryRepository = productCategoryRepository;
    }

    public async Task CheckCategoryAsync(Guid storeRoomAreaId, Guid categoryId)
    {
      // Details are not included here, so the category collection is loaded explicitly in the next
      // step before it is read.
      var area = await _storeRoomAreaRepository.FindAsync(storeRoomAreaId, false);
      if (area == null)
      {
        throw new UserFriendlyException($"库位{storeRoomAreaId}不存在");
      }

      await _storeRoomAreaRepository.EnsureCollectionLoadedAsync(area, x => x.ProductCategories);
      // A location with no category links accepts every category.
      if (!area.ProductCategories.Any())
      {
        return;
      }

      // Example: with links to categories X and Y, asking for Z throws with the location's
      // FullName as AreaName, while asking for X passes.
      if (!area.ProductCategories.Select(x => x.ProductCategoryId).ToList().Contains(categoryId))
      {
        throw new BusinessException("SparePartManagement:00013")
          .WithData("AreaName", area.FullName);
      }
    }

    /// <summary>
    /// 检查删除
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task CheckDeletionAsync(Guid id)
    {
      bool hasChild = await _storeRoomAreaRepository.AnyAsync(x => x.ParentId.HasValue && x.ParentId.Value == id);
      if (hasChild)
      {
        throw new BusinessException("SparePartManagement:00015");
      }
      // Both the child check and this SKU check throw the same error code, so the message does not
      // tell which one failed.
      var hasSku = await _productSkuRepository.AnyAsync(x => x.ShelfId.HasValue && x.ShelfId.Value == id);
      if (hasSku)
      {
        throw new BusinessException("SparePartManagement:00015");
      }
    }

    /// <summary>
    /// 获取完成名称
    /// </summary>
    /// <param name="entity"></param>
    /// <returns></returns>
    public async Task<string> GetFullNameAsync(StoreRoomArea entity)
    {
      if (entity.ParentId.HasValue)
      {
        // Example: C under B under A gives GetParentNamesAsync(B) = "A/B", then "/C" is appended,
        // yielding "A/B/C".
        return await GetParentNamesAsync(entity.ParentId.Value) + StoreRoomArea.SpiltChar + entity.AreaName;
      }
      else
      {
        return entity.AreaName;
      }
    }

    /// <summary>
    /// 获取父级名称
    /// </summary>
    /// <param name="parentId"></param>
    /// <param name="recursive"></param>
    /// <returns></returns>
    public async Task<string> GetParentNamesAsync(Guid parentId, bool recursive = true)
    {
      string parentName = string.Empty;
      var parent = await _storeRoomAreaRepository.FindAsync(parentId);
      parentName = parent?.AreaName;
      // With recursive false only the direct parent's name is returned; otherwise each further
      // ancestor is fetched and its path is put in front.
      if (recursive)
      {
        if (parent != null && parent.ParentId.HasValue)
        {
          var parentNames = await GetParentNamesAsync(parent.ParentId.Value, recursive);
          parentName = parentNames + StoreRoomArea.SpiltChar + parentName;
        }
      }
      return parentName;
    }

    /// <summary>
    /// 库位是否为空
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<bool> IsEmptyAsync(Guid id)
    {
      var query = (await _productSkuRepository.GetQueryableAsync())
        .Where(x => x.ShelfId.HasValue && x.ShelfId.Value == id);
      var sum = await AsyncExecuter.SumAsync(query.Select(x => x.Num));
      // Sums Num across SKUs whose ShelfId is this location; a total of zero or less counts as
      // empty.
      return sum <= 0;
    }
  }
}
