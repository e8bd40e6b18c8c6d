using System;
using System.Collections.Generic;
using System.Linq;
using Jalrinix.SparePartManagement.Products;
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Jalrinix.SparePartManagement.StoreRooms;
using Volo.Abp;
using Volo.Abp.Domain.Entities;

namespace Jalrinix.SparePartManagement.StoreForms
{
  /// <summary>
  /// 出入库单明细
  /// </summary>
  public class StoreFormItem : Entity<Guid>, IProductSkuIdentity
  {
    /// <summary>
    /// Private constructor for the ORM only.
    /// </summary>
    private StoreFormItem()
    { }
    public const string AssetCodesSplitChar = ",";
    /// <summary>
    /// NumBefore is set here but BeforeNum and AfterNum are not; they stay null until set.
    /// </summary>
    public StoreFormItem(Guid id, Guid formId, Guid productId, Guid roomId, decimal num, decimal? numBefore = null,
        Guid? productSkuId = null, Guid? shelfId = null, string remark = null) : base(id)
    {
      FormId = formId;
      ProductId = productId;
      Num = num;
      NumBefore = numBefore;
      ProductSkuId = productSkuId;
      RoomId = roomId;
      ShelfId = shelfId;
      Remark = remark;
    }

    /// <summary>
    /// 单据ID
    /// </summary>
    public virtual Guid FormId { get; set; }
    /// <summary>
    /// 物料ID
    /// </summary>
    public virtual Guid ProductId { get; set; }
    /// <summary>
    /// 物料
    /// </summary>
    public virtual Product Product { get; set; }

    /// <summary>
    /// 数量
    /// </summary>
    public virtual decimal Num { get; set; }

    /// <summary>
    /// 变动前数量
    /// 前端不用录入
    /// </summary>
    public virtual decimal? BeforeNum { get; set; }

    /// <summary>
    /// 变动后数量
    /// 前端不用录入
    /// </summary>
    public virtual decimal? AfterNum { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    public virtual string Remark { get; set; }
    /// <summary>
    /// 制造商ID
    /// </summary>
    public virtual Guid? FactoryId { get; set; }
    /// <summary>
    /// 供应商ID
    /// </summary>
    public virtual Guid? SupplierId { get; set; }
    /// <summary>
    /// 生产日期
    /// </summary>
    public virtual DateTime? ProductionDate { get; set; }

    #region 关键字段

    /// <summary>
    /// 物料SKU
    /// </summary>
    public virtual Guid? ProductSkuId { get; set; }

    public virtual ProductSku ProductSku { get; set; }

    /// <summary>
    /// 库房ID
    /// </summary>
    public virtual Guid RoomId { get; set; }

    /// <summary>
    /// 库房
    /// </summary>
    public virtual StoreRoom Room { get; set; }

    /// <summary>
    /// 库区
    /// </summary>
    public virtual Guid? ShelfId { get; set; }

    /// <summary>
    /// 库区
    /// </summary>
    public virtual StoreRoomArea RoomArea { get; set; }

    /// <summary>
    /// 操作前的数量
    /// </summary>
    public virtual decimal? NumBefore { get; set; }

    /// <summary>
    /// 资产码（当物料已台/件管理时的资产码）
    /// </summary>
    public virtual string AssetCodes { get; set; }

    /// <summary>
    /// For example, "A1, B2" yields ["A1","B2"]; empty segments from ",," are kept as empty
    /// strings.
    /// </summary>
    public virtual List<string> GetAssetCodes()
    {
      if (AssetCodes.IsNullOrWhiteSpace())
        return new List<string>();
      return AssetCodes.Split(AssetCodesSplitChar).Select(s => s.Trim()).ToList();
    }

    public virtual StoreFormItem SetAssetCodes(string assetCodes)
    {
      AssetCodes = assetCodes;
      return this;
    }

    /// <summary>
    /// 子明细ID
    /// </summary>
    public virtual Guid? StoreFormItemId { get; set; }

    /// <summary>
    /// 是否必须归还
    /// </summary>
    public virtual bool IsMustReturned { get; set; }

    /// <summary>
    /// 是否已归还
    /// </summary>
    public virtual bool IsReturned { get; set; }

    /// <summary>
    /// 归还数量
    /// </summary>
    public virtual decimal ReturnedCount { get; private set; }

    /// <summary>
    /// 设置是否已归还
    /// </summary>
    /// <returns></returns>
    public virtual StoreFormItem CheckIsReturned()
    {
      // Returned once the accumulated count reaches Num, so over-returning still counts as
      // returned.
      IsReturned = ReturnedCount >= Num;
      return this;
    }

    /// <summary>
    /// 设置已归还的数量
    /// </summary>
    /// <param name="count"></param>
    /// <returns></returns>
    public virtual decimal SetReturnedCount(decimal count)
    {
      // Adds to the running total instead of replacing it; passing a negative count reduces it.
      // CheckIsReturned must be called afterward.
      ReturnedCount += count;
      return ReturnedCount;
    }

    /// <summary>
    /// 父ID
    /// </summary>
    public virtual Guid? ParentId { get; private set; }

    /// <summary>
    /// 设置父ID
    /// </summary>
    /// <param name="parentId"></param>
    public virtual void SetParentId(Guid? parentId = null)
    {
      ParentId = parentId;
    }

    #endregion

    #region 变更台账冗余字段

    /// <summary>
    /// 厂商Id
    /// </summary>
    public Guid? ProductFactoryId { get; set; }
    /// <summary>
    /// 质保期
    /// </summary>
    public int? Warranty { get; set; }
    /// <summary>
    /// 计量单位
    /// </summary>
    public WarrantyTypes? WarrantyType { get; set; }
    /// <summary>
    /// 单价
    /// </summary>
    public decimal? UnitPrice { get; set; }
    /// <summary>
    /// 备注
    /// </summary>
    public string ItemRemark { get; set; }
    /// <summary>
    /// 垃圾来源
    /// </summary>
    public string SourceOfWaste { get; set; }
    /// <summary>
    /// 装置名称
    /// </summary>
    public string Container { get; set; }
    /// <summary>
    /// 装置数量
    /// </summary>
    public float? ContainerCount { get; set; }
    /// <summary>
    /// 重量
    /// </summary>
    public float? Weight { get; set; }
    /// <summary>
    /// 垃圾去向
    /// </summary>
    public string WhereTheWasteGoes { get; set; }

    #endregion

    #region 老数据备份

    /// <summary>
    /// 修改前生产日期
    /// </summary>
    public DateTime? ProductionDateBefore { get; set; }
    /// <summary>
    /// 修改前质保期
    /// </summary>
    public int? WarrantyBefore { get; set; }
    /// <summary>
    /// 修改前质保期类型
    /// </summary>
    public WarrantyTypes? WarrantyTypeBefore { get; set; }
    /// <summary>
    /// 修改前单价
    /// </summary>
    public decimal? UnitPriceBefore { get; set; }
    /// <summary>
    /// 修改前备注
    /// </summary>
    public string ItemRemarkBefore { get; set; }
    /// <summary>
    /// 修改前供应商Id
    /// </summary>
    public Guid? SupplierIdBefore { get; set; }
    /// <summary>
    /// 修改前厂商Id
    /// </summary>
    public Guid? ProductFactoryIdBefore { get; set; }
    /// <summary>
    /// 修改前垃圾来源
    /// </summary>
    public string SourceOfWasteBefore { get; set; }
    /// <summary>
    /// 修改前装置名称
    /// </summary>
    public string ContainerBefore { get; set; }
    /// <summary>
    /// 修改前装置数量
    /// </summary>
    public float? ContainerCountBefore { get; set; }
    /// <summary>
    /// 修改前垃圾去向
    /// </summary>
    public string WhereTheWasteGoesBefore { get; set; }

    #endregion
  }
}
