/*
 * Models a storage location in a store room as a tree node, with parent link, level and children
 * from the tree contract, plus links to the product categories allowed there. The path name is
 * built outside and stored through SetFullName, and the code through SetAreaCode; AddCategory and
 * RemoveCategory keep at most one link per category id.
 */
using Jalrinix.Abp.Trees;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Volo.Abp;
using Volo.Abp.Domain.Entities.Auditing;

namespace Jalrinix.SparePartManagement.StoreRoomAreas
{
  /// <summary>
  /// 库位
  /// </summary>
  public class StoreRoomArea : FullAuditedEntity<Guid>, ITree<StoreRoomArea>
  {
    /// <summary>
    /// Separator placed between ancestor names when StoreRoomAreaManager builds a full path such as
    /// A/B/C.
    /// </summary>
    public const string SpiltChar = "/";
    public virtual Guid RoomId { get; set; }
    public virtual StoreRooms.StoreRoom Room { get; set; }
    /// <summary>
    /// 区域名称
    /// </summary>
    public virtual string AreaName { get; set; }

    /// <summary>
    /// 系统自动生成
    /// </summary>
    public virtual string AreaCode { get; private set; }
    public virtual StoreRoomArea SetAreaCode(string areaCode)
    {
      AreaCode = areaCode;
      return this;
    }
    /// <summary>
    /// 名称全称
    /// </summary>
    public virtual string FullName { get; private set; }
    /// <summary>
    /// Overwrites DisplayName as well, so after this call the tree shows the full path instead of
    /// the bare AreaName set by the constructor.
    /// </summary>
    public virtual void SetFullName(string fullName)
    {
      FullName = fullName;
      DisplayName = fullName;
    }
    /// <summary>
    /// 汉字拼音首字母
    /// </summary>
    public virtual string Spell { get; set; }
    #region ITree<StoreRoomArea>
    /// <summary>
    /// 编码
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// 层级
    /// </summary>
    public int Level { get; set; }

    /// <summary>
    /// 父节点ID
    /// </summary>
    public Guid? ParentId { get; set; }

    /// <summary>
    /// 父节点
    /// </summary>
    public StoreRoomArea Parent { get; set; }

    /// <summary>
    /// 子节点
    /// </summary>
    public ICollection<StoreRoomArea> Children { get; set; }

    public string DisplayName { get; set; }

    public int ChildrenCount { get; set; }
    #endregion

    public virtual ICollection<RoomAreaProductCategory> ProductCategories { get; private set; }
    /// <summary>
    /// Removes the first link with this category id and does nothing when none exists.
    /// </summary>
    public virtual StoreRoomArea RemoveCategory(Guid categoryId)
    {
      var p = ProductCategories.FirstOrDefault(x => x.ProductCategoryId == categoryId);
      if (p != null)
      {
        ProductCategories.Remove(p);
      }
      return this;
    }
    public virtual StoreRoomArea AddCategory(Guid categoryId)
    {
      if (!ProductCategories.Any(x => x.ProductCategoryId == categoryId))
      {
        ProductCategories.Add(new RoomAreaProductCategory(
          Id,
          categoryId
        ));
      }
      return this;
    }



    public StoreRoomArea()
    {
      ProductCategories = new Collection<RoomAreaProductCategory>();
      Children = new Collection<StoreRoomArea>();
    }

    /// <summary>
    /// areaName must be non-null and at most 200 characters and spell at most 64; the child and
    /// category collections start empty here and in the parameterless constructor, so callers can
    /// add to them without null checks.
    /// </summary>
    public StoreRoomArea(Guid id, Guid roomId, string areaName, Guid? parentId = null, string spell = null) : base(id)
    {
      Check.NotNull(areaName, nameof(areaName));
      Check.Length(areaName, nameof(areaName), 200, 0);
      Check.Length(spell, nameof(spell), 64, 0);
      RoomId = roomId;
      AreaName = areaName;
      DisplayName = areaName;
      Spell = spell;
      ParentId = parentId;
      Children = new Collection<StoreRoomArea>();
      ProductCategories = new Collection<RoomAreaProductCategory>();
    }
  }
}
