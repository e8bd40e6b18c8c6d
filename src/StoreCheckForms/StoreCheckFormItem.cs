using System;
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.Products;
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Jalrinix.SparePartManagement.StoreRooms;
using JetBrains.Annotations;
using Volo.Abp;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.StoreCheckForms
{
    public class StoreCheckFormItem : Entity<Guid>, IProductSkuIdentity
    {
        public StoreCheckFormItem()
        {
        }

        public StoreCheckFormItem([NotNull] Guid id)
            : base(id)
        {
        }

        public Guid FormId { get; set; }

        public Guid ProductId { get; set; }

        [IgnoreMultiTenancy]
        public Product Product { get; set; }

        public DateTime? ProductionDate { get; set; }

        public virtual Guid RoomId { get; set; }

        public StoreRoom Room { get; set; }

        public Guid? ShelfId { get; set; }

        public StoreRoomArea RoomArea { get; set; }

        public Guid? ProductSkuId { get; set; }
        public ProductSku ProductSku { get; set; }

        /// <summary>
        /// A null value gives an empty GetCheckResult, and all three extension predicates return
        /// false for it.
        /// </summary>
        public decimal? NewNum { get; set; }

        public decimal BeforeNum { get; set; }

        public virtual string Remark { get; set; }

        public virtual Guid UserId { get; set; }

        public virtual string UserName { get; set; }

        public virtual DateTime CheckTime { get; set; }

        /// <summary>
        /// Holds another item's Id. Copy does not carry it over, so when items are copied into a
        /// new form the manager rewrites it to the Id of the copied parent.
        /// </summary>
        public virtual Guid? ParentId { get; private set; }

        public virtual void SetParentId(Guid? parentId = null)
        {
            ParentId = parentId;
        }

        /// <summary>
        /// Classifies by the sign of NewNum − BeforeNum: with BeforeNum 10, a NewNum of 12 gives
        /// 盘入, 8 gives 盘出 and 10 gives 盘平. IsAbnormal below differs on null: BeforeNum != NewNum is
        /// true when NewNum is null, so an uncounted line reads as abnormal there but gives an
        /// empty string here.
        /// </summary>
        public virtual string GetCheckResult()
        {
            if (NewNum == null) return string.Empty;
            if (NewNum.Value - BeforeNum > 0) return "盘入";
            if (NewNum.Value - BeforeNum < 0) return "盘出";
            return "盘平";
        }

        /// <summary>
        /// 原商品数量和新商品数量不同时，非正常
        /// </summary>
        public virtual bool IsAbnormal => BeforeNum != NewNum;

        /// <summary>
        /// 如果Guid有值,表明该记录为复制生成
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public virtual Guid? CopyFrom { get; set; }


        #region 2023-12-29 增加新增字段
        /// <summary>
        /// 保修期
        /// </summary>
        public int? BeforeWarranty { get; set; }
        /// <summary>
        /// The Before* fields hold the state as recorded and the New* fields further down hold the
        /// counted values, mirrored field by field. NewWeight has no Before counterpart.
        /// </summary>
        public WarrantyTypes? BeforeWarrantyType { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public decimal? BeforeUnitPrice { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string BeforeItemRemark { get; set; }

        /// <summary>
        /// 供应商Id
        /// </summary>
        public Guid? BeforeSupplierId { get; set; }

        /// <summary>
        /// 厂商Id
        /// </summary>
        public Guid? BeforeProductFactoryId { get; set; }

        /// <summary>
        /// 废料来源单位
        /// </summary>
        public string BeforeSourceOfWaste { get; set; }

        /// <summary>
        /// 转移容器
        /// </summary>
        public string BeforeContainer { get; set; }

        /// <summary>
        /// 体积
        /// </summary>
        public float? BeforeContainerCount { get; set; }

        /// <summary>
        /// 废料去向
        /// </summary>
        public string BeforeWhereTheWasteGoes { get; set; }

        /// <summary>
        /// Kept apart from ProductionDate; Copy carries only ProductionDate, not this pair.
        /// </summary>
        public DateTime? BeforeProductionDate { get; set; }

        public DateTime? NewProductionDate { get; set; }

        /// <summary>
        /// 保修期
        /// </summary>
        public int? NewWarranty { get; set; }
        public WarrantyTypes? NewWarrantyType { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public decimal? NewUnitPrice { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string NewItemRemark { get; set; }

        /// <summary>
        /// 供应商Id
        /// </summary>
        public Guid? NewSupplierId { get; set; }

        /// <summary>
        /// 厂商Id
        /// </summary>
        public Guid? NewProductFactoryId { get; set; }

        /// <summary>
        /// 废料来源单位
        /// </summary>
        public string NewSourceOfWaste { get; set; }

        /// <summary>
        /// 转移容器
        /// </summary>
        public string NewContainer { get; set; }

        /// <summary>
        /// 体积
        /// </summary>
        public float? NewContainerCount { get; set; }

        /// <summary>
        /// 重量
        /// </summary>
        public float? NewWeight { get; set; }

        /// <summary>
        /// 废料去向
        /// </summary>
        public string NewWhereTheWasteGoes { get; set; }

        #endregion
    }

    public static class StoreCheckFormItemExtensions
    {
        /// <summary>
        /// For a non-null NewNum, exactly one of IsCheckIn, IsCheckOut and IsOnlyChecking is true;
        /// for a null NewNum, all three are false.
        /// </summary>
        public static bool IsCheckIn(this StoreCheckFormItem item)
        {
            return item.NewNum != null && item.NewNum > item.BeforeNum;
        }

        public static bool IsCheckOut(this StoreCheckFormItem item)
        {
            return item.NewNum != null && item.NewNum < item.BeforeNum;
        }

        public static bool IsOnlyChecking(this StoreCheckFormItem item)
        {
            return item.NewNum != null && item.NewNum == item.BeforeNum;
        }

        /// <summary>
        /// 复制对象
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newId"></param>
        /// <returns></returns>
        public static StoreCheckFormItem Copy(
            this StoreCheckFormItem item,
            Guid newId
        )
        {
            return new StoreCheckFormItem(newId)
            {
                FormId = item.FormId,
                ProductId = item.ProductId,
                ProductionDate = item.ProductionDate,
                RoomId = item.RoomId,
                ShelfId = item.ShelfId,
                ProductSkuId = item.ProductSkuId,
                NewNum = item.NewNum,
                BeforeNum = item.BeforeNum,
                Remark = item.Remark,
                UserId = item.UserId,
                UserName = item.UserName,
                CheckTime = item.CheckTime,
                CopyFrom = item.Id
            };
        }
    }
}
