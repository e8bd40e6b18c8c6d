/*
 * Joins a store room to a user who administers it, carrying a copied display name and a default
 * flag; StoreRoom.AddAdministrator creates and updates these.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace Jalrinix.SparePartManagement.StoreRooms
{
  /// <summary>
  /// 库房管理员
  /// </summary>
  public class StoreRoomAdministrator : Entity
  {
    /// <summary>
    /// 库房ID
    /// </summary>
    public virtual Guid RoomId { get; set; }

    /// <summary>
    /// 用户ID
    /// </summary>
    public virtual Guid UserId { get; set; }

    /// <summary>
    /// 管理员名称（冗余字段）
    /// </summary>
    public virtual string AdminName { get; set; }

    /// <summary>
    /// 默认管理员
    /// </summary>
    public virtual bool IsDefaultAdmin { get; set; }

    public StoreRoomAdministrator() { }

    public StoreRoomAdministrator(Guid roomId, Guid userId, bool isDefaultAdmin, string adminName = null)
    {
      RoomId = roomId;
      UserId = userId;
      IsDefaultAdmin = isDefaultAdmin;
      AdminName = adminName;
    }

    /// <summary>
    /// Keyed by room and user together, so one user can administer many rooms but appears once per
    /// room.
    /// </summary>
    public override object[] GetKeys()
    {
      return new object[] { RoomId, UserId };
    }
  }
}
