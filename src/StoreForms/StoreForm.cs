using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Volo.Abp;
using Volo.Abp.Auditing;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Validation;

namespace Jalrinix.SparePartManagement.StoreForms
{
  /// <summary>
  /// 出入库单据
  /// </summary>
  public class StoreForm : FullAuditedAggregateRoot<Guid>, IMultiTenant
  {
    public StoreForm()
    {
      Images = new Collection<StoreFormImage>();
      Items = new Collection<StoreFormItem>();
    }

    public StoreForm(Guid id)
        : base(id)
    {
      Images = new Collection<StoreFormImage>();
      Items = new Collection<StoreFormItem>();
    }

    /// <summary>
    /// Title, batch and remark are limited to 128, 32 and 1024 characters; the items and images
    /// start empty.
    /// </summary>
    public StoreForm(Guid id,
      string title, string batch,
      StoreFormType formType,
      Guid operatorId, string operatorName, DateTime operationTime,
      string remark = null, Guid? requestFormId = null,
      bool isDraft = false)
        : base(id)
    {
      Check.Length(title, nameof(title), 128);
      Check.Length(batch, nameof(batch), 32);
      Check.Length(remark, nameof(remark), 1024);

      Title = title;
      Batch = batch;
      FormType = formType;
      OperatorId = operatorId;
      OperatorName = operatorName;
      OperationTime = operationTime;
      Remark = remark;
      RequestFormId = requestFormId;
      IsDraft = isDraft;

      Images = new Collection<StoreFormImage>();
      Items = new Collection<StoreFormItem>();
    }

    /// <summary>
    /// 租户ID
    /// </summary>
    public virtual Guid? TenantId { get; set; }
    /// <summary>
    /// 单据标题
    /// </summary>
    public virtual string Title { get; set; }
    /// <summary>
    /// 单据批次号
    /// </summary>
    public virtual string Batch { get; set; }
    /// <summary>
    /// 出入库申请单Id,当出入库申请单为空值时，说明为无申请出入库业务
    /// </summary>
    public virtual Guid? RequestFormId { get; set; }
    /// <summary>
    /// 是否是草稿
    /// </summary>
    public virtual bool IsDraft { get; set; }

    /// <summary>
    /// 入库单ID
    /// 由于出库分单而生成入库单
    /// </summary>
    public virtual Guid? StoreFormId { get; set; }

    /// <summary>
    /// 出入库类型
    /// </summary>
    public virtual StoreFormType FormType { get; set; }

    /// <summary>
    /// 操作人ID
    /// 针对出库，操作人就是领用人
    /// </summary>
    public virtual Guid OperatorId { get; set; }

    /// <summary>
    /// 操作人姓名
    /// </summary>
    public virtual string OperatorName { get; set; }

    /// <summary>
    /// 操作时间
    /// 入库、出库时间
    /// 调拨更改明细时间
    /// 盘点保存时间
    /// </summary>
    public virtual DateTime OperationTime { get; set; }


    /// <summary>
    /// 领用部门或调拨部门
    /// </summary> 
    public virtual Guid? OrganizationUnitId { get; set; }

    /// <summary>
    /// 领用部门或调拨部门描述
    /// </summary>
    public virtual string OrganizationUnitDisplay { get; set; }


    /// <summary>
    /// 备注
    /// </summary>
    public virtual string Remark { get; set; }

    /// <summary>
    /// 是否需要归还（主要针对工具出库）
    /// </summary>
    public virtual bool IsNeedReturned { get; set; }

    /// <summary>
    /// 是否已归还
    /// </summary>
    public virtual bool IsReturned { get; set; }

    /// <summary>
    /// 是否已归还物资 出库单子项所有做了归还待确认入库后设为true
    /// </summary>
    public virtual bool IsReturnedMaterial { get; set; }
    /// <summary>
    /// 设备ID
    /// </summary>
    public virtual Guid? DeviceId { get; private set; }

    /// <summary>
    /// 是否已失效：
    /// 单据修改或取消后，设置为true
    /// </summary>
    public virtual bool IsInvalid { get; private set; }

    /// <summary>
    /// 取消人ID
    /// </summary>
    public virtual Guid? CancelUserId { get; private set; }

    /// <summary>
    /// 取消时间
    /// </summary>
    public virtual DateTime? CancelDate { get; private set; }
    /// <summary>
    /// 是否允许过期撤回
    /// </summary>
    /// <returns></returns>
    public virtual bool IsAllowedCancel()
    {
      // Only transfer and repair forms, outbound or inbound, allow a late cancel.
      return FormType == StoreFormType.转储出库 ||
        FormType == StoreFormType.维修出库 ||
        FormType == StoreFormType.转储入库 ||
        FormType == StoreFormType.维修入库;
    }

    /// <summary>
    /// 撤回及取消
    /// </summary>
    /// <param name="userId">撤回人ID</param>
    /// <param name="dateTime">撤回时间</param>
    /// <returns></returns>
    public virtual StoreForm Cancel(Guid userId, DateTime dateTime)
    {
      CancelUserId = userId;
      CancelDate = dateTime;
      SetIsInvalid(true);
      return this;
    }

    /// <summary>
    /// 设置失效状态
    /// </summary>
    /// <param name="isInvalid">是否撤销</param>
    public virtual StoreForm SetIsInvalid(bool isInvalid)
    {
      IsInvalid = isInvalid;
      return this;
    }

    /// <summary>
    /// 设置设备ID
    /// </summary>
    /// <param name="deviceId"></param>
    public virtual void SetDeviceId(Guid? deviceId)
    {
      DeviceId = deviceId;
    }

    /// <summary>
    /// 图片
    /// </summary>
    public virtual ICollection<StoreFormImage> Images { get; private set; }

    /// <summary>
    /// 子集
    /// </summary>
    public virtual ICollection<StoreFormItem> Items { get; private set; }

    /// <summary>
    /// 设置是否需要归还
    /// </summary>
    /// <returns></returns>
    public virtual bool CheckAndSetIsNeedReturned()
    {
      // Stores and returns the result; it must be called again after the items change.
      return IsNeedReturned = Items.Any(x => x.IsMustReturned);
    }

    /// <summary>
    /// 设置是否已归还
    /// </summary>
    /// <returns></returns>
    public virtual bool CheckAndSetIsReturned()
    {
      // With no items that must be returned, All is true, so the form counts as returned.
      return IsReturned = Items.Where(x => x.IsMustReturned).All(x => x.IsReturned);
    }

    /// <summary>
    /// 添加图片
    /// </summary>
    /// <param name="fileToken"></param>
    /// <param name="fileName"></param>
    /// <param name="fileSize"></param>
    /// <param name="fileContentType"></param>
    /// <param name="itemId"></param>
    /// <param name="isSignature"></param>
    /// <returns></returns>
    public virtual StoreForm AddImage(string fileToken,
      string fileName = null,
      long fileSize = 0,
      string fileContentType = null,
      Guid? itemId = null,
      bool isSignature = false
      )
    {
      // A token already present is skipped, matching the key of token and form; other fields of
      // the repeat call are dropped.
      if (!Images.Any(x => x.FileToken == fileToken))
      {
        Images.Add(new StoreFormImage(
          Id,
          fileToken,
          fileName,
          fileSize,
          fileContentType,
          itemId,
          isSignature
        ));
      }
      return this;
    }
    /// <summary>
    /// Replaces the whole collection with the given list, which may hold items of another FormId.
    /// </summary>
    public virtual void SetItems(List<StoreFormItem> mitems)
    {
      Items = mitems;
    }
    public virtual Guid? DirectScrapId { get; set; }
  }
}
