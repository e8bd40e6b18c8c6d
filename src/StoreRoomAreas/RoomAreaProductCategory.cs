/*
 * Links one storage location to one product category; a location's set of these rows limits which
 * categories may be placed there.
 */
using Jalrinix.SparePartManagement.ProductCategories;
using Jalrinix.SparePartManagement.StoreRooms;
using System;
using Volo.Abp.Domain.Entities;

namespace Jalrinix.SparePartManagement.StoreRoomAreas
{
  /// <summary>
  /// 库位物料种类
  /// </summary>
  public class RoomAreaProductCategory : Entity
  {
    public Guid RoomAreaId { get; set; }

    public Guid ProductCategoryId { get; set; }

    public ProductCategory ProductCategory { get; set; }

    public RoomAreaProductCategory(Guid roomAreaId, Guid productCategoryId)
    {
      RoomAreaId = roomAreaId;
      ProductCategoryId = productCategoryId;
    }

    /// <summary>
    /// Composite key of location and category, so each pair exists at most once.
    /// </summary>
    public override object[] GetKeys()
    {
      return new object[] { RoomAreaId, ProductCategoryId };
    }

  }
}
