/*
 * Represents a tenant-scoped store room with its settings, approval flags and flow keys, and the
 * set of administrators who manage it. Administrators are changed through AddAdministrator and
 * RemoveAdministrator, which keep one entry per user and make a newly flagged default the only
 * default. StoreRoomDataSeeder uses DefaultStoreRoomName to create one room per tenant, and
 * StoreRoomManager's deletion check rejects rooms still referenced by store forms.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Volo.Abp;
using Volo.Abp.Auditing;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.StoreRooms
{
  /// <summary>
  /// 库房
  /// </summary>
  public class StoreRoom : FullAuditedAggregateRoot<Guid>, IMultiTenant
  {
    /// <summary>
    /// Name looked up by StoreRoomDataSeeder to decide whether a tenant already has its default
    /// room.
    /// </summary>
    public const string DefaultStoreRoomName = "默认库房";

    /// <summary>
    /// 租户ID
    /// </summary>
    public virtual Guid? TenantId { get; set; }

    /// <summary>
    /// 名称
    /// </summary>
    public virtual string Name { get; set; }

    /// <summary>
    /// 编码
    /// </summary>
    public virtual string Code { get; set; }

    /// <summary>
    /// 位置
    /// </summary>
    public virtual string Position { get; set; }

    /// <summary>
    /// 最大容量
    /// </summary>
    public virtual string MaxLimit { get; set; }

    /// <summary>
    /// 是否启用
    /// </summary>
    public virtual bool IsEnabled { get; set; }

    /// <summary>
    /// 备管理责任部门
    /// </summary>
    public virtual Guid? OrganizationUnitId { get; set; }

    /// <summary>
    /// 加工间/工具间（高周转件、易损件）/备品备件库、种类
    /// </summary>
    public ProductCategoryEnum CategoryType { get; set; } = ProductCategoryEnum.SpareParts;

    /// <summary>
    /// 描述
    /// </summary>
    public virtual string Description { get; set; }

    /// <summary>
    /// 管理员
    /// </summary>
    public virtual ICollection<StoreRoomAdministrator> Administrators { get; private set; }

    public StoreRoom()
    {
      Administrators = new Collection<StoreRoomAdministrator>();
    }

    public StoreRoom(Guid id, string name, string code, bool isEnabled, string description,
      string position = null,
      string maxLimit = null,
      Guid? organizationUnitId = null) : base(id)
    {
      // name and code are required, with maximum lengths 1024 and 128; description and position
      // are limited to 2048 and 1024, while MaxLimit is stored as given.
      Check.NotNull(name, nameof(name));
      Check.Length(name, nameof(name), 1024, 0);
      Check.NotNull(code, nameof(code));
      Check.Length(code, nameof(code), 128, 0);
      Check.Length(description, nameof(description), 2048, 0);
      Check.Length(position, nameof(position), 1024, 0);
      Name = name;
      Code = code;
      IsEnabled = isEnabled;
      Description = description;
      Position = position;
      MaxLimit = maxLimit;
      OrganizationUnitId = organizationUnitId;
      Administrators = new Collection<StoreRoomAdministrator>();
    }

    public virtual StoreRoom RemoveAdministrator(Guid userId)
    {
      // Removes every entry for the user; an unknown user leaves the collection unchanged.
      Administrators.RemoveAll(x => x.UserId == userId);
      return this;
    }

    public virtual StoreRoom AddAdministrator(Guid userId, string adminName, bool isDefaultAdmin)
    {
      // A new user gets an entry bound to this room's Id; a known user keeps the entry but has its
      // name and default flag overwritten.
      if (!Administrators.Any(x => x.UserId == userId))
      {
        Administrators.Add(new StoreRoomAdministrator(Id, userId, isDefaultAdmin, adminName));
      }
      else
      {
        var a = Administrators.FirstOrDefault(x => x.UserId == userId);
        a.AdminName = adminName;
        a.IsDefaultAdmin = isDefaultAdmin;
      }

      // Setting a default clears the flag on all other administrators, so after this call the
      // given user is the only default. Example: with admins U1 (default) and U2,
      // AddAdministrator(U2, name, true) leaves U2 default and U1 not.
      if (isDefaultAdmin)
      {
        foreach (var a in Administrators)
        {
          if (a.UserId != userId)
          {
            a.IsDefaultAdmin = false;
          }
        }
      }

      return this;
    }

    /// <summary>
    /// 是否启用审批
    /// </summary>
    public bool ApplyForm { get; set; }
    /// <summary>
    /// 审批流程
    /// </summary>
    public string ApplyFlowKey { get; set; }
    /// <summary>
    /// 出库是否自动出库
    /// </summary>
    public bool TakeOutIsAutoOut { get; set; }
    /// <summary>
    /// 是否监控
    /// </summary>
    public bool IsDangerourAudit { get; set; }
    /// <summary>
    /// 危化品审为流程ID
    /// </summary>
    public string DangerousFlowId { get; set; }
    /// <summary>
    /// 是否达标抽查
    /// </summary>
    public bool IsCheckAudit { get; set; }
    public string CheckFlowId { get; set; }
    /// <summary>
    /// 是否调拨审
    /// </summary>
    public bool IsMoveAudit { get; set; }
    /// <summary>
    /// 调拨审核流程ID
    /// </summary>
    public string MoveFlowId { get; set; }
    /// <summary>
    /// 工厂
    /// </summary>
    public Guid FactoryId { get; set; }

    /// <summary>
    /// 是否需要ERP审批
    /// </summary>
    public bool ErpAudit { get; set; }
    /// <summary>
    /// ERP审批流程
    /// </summary>
    public string ErpFlowID { get; set; }

    public string FactoryName { get; set; }
    /// <summary>
    /// 生成编辑标记
    /// </summary>
    public bool IsEditable { get; private set; }
    /// <summary>
    /// Editability can change only through this method; called with no argument it turns editing
    /// on.
    /// </summary>
    public virtual StoreRoom SetIsEditable(bool isEditable = true)
    {
      IsEditable = isEditable;
      return this;
    }
  }
}
