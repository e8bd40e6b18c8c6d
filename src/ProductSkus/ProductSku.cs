/*
 * Holds one stock batch of a product in a store room, optionally on a shelf, with its quantity,
 * its asset codes and its batch attributes. Quantity changes go through InStore, OutStore and the
 * two Check overloads. Each of these queues a ProductSkuEventData local event carrying the before
 * and after quantities plus the form and form item ids. Asset codes are kept as one
 * separator-joined string, and SetAssetCodes and RemoveAssets edit it through the list form from
 * GetAssetCodes. Expiry is derived from the production date plus a warranty length in days, months
 * or years.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalrinix.SparePartManagement.Products;
using Jalrinix.SparePartManagement.StoreForms;
using Jalrinix.SparePartManagement.StoreRooms;
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Volo.Abp;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.ProductSkus
{
    /// <summary>
    /// 产品SKU
    /// </summary>
    public class ProductSku : FullAuditedAggregateRoot<Guid>, IMultiTenant, IProductSkuIdentity
    {
        /// <summary>
        /// 资产编码分隔符
        /// </summary>
        public const string AssetCodesSeparator = ",";
        
        /// <summary>
        /// 租户Id
        /// </summary>
        public virtual Guid? TenantId { get; set; }

        /// <summary>
        /// 产品Id
        /// </summary>
        public virtual Guid ProductId { get; set; }

        /// <summary>
        /// 产品
        /// </summary>
        public virtual Product Product { get; set; }
        
        /// <summary>
        /// 生产日期
        /// </summary>
        public virtual DateTime? ProductionDate { get; set; }

        /// <summary>
        /// 仓库Id
        /// </summary>
        public virtual Guid RoomId { get; set; }

        /// <summary>
        ///  仓库
        /// </summary>
        public virtual StoreRoom Room { get; set; }

        /// <summary>
        /// 货架Id
        /// </summary>
        public virtual Guid? ShelfId { get; set; }

        /// <summary>
        /// 货架
        /// </summary>
        public virtual StoreRoomArea RoomArea { get; set; }

        /// <summary>
        /// 库存数量
        /// </summary>
        public virtual decimal Num { get; private set; }

        /// <summary>
        /// 资产编码列表，逗号分隔
        /// </summary>
        public virtual string AssetCodes { get; private set; }

        /// <summary>
        /// 产品出库
        /// </summary>
        /// <param name="num"></param>
        /// <param name="StoreFormId"></param>
        /// <param name="StoreFormItemId"></param>
        /// <returns></returns>
        public virtual ProductSku OutStore(decimal num, Guid StoreFormId,Guid StoreFormItemId)
        {
            // OutStore never drives stock below zero. When the request meets or exceeds current
            // stock, Num becomes 0; otherwise it is reduced. For example, Num 5 minus 8 gives 0,
            // and Num 5 minus 2 gives 3.
            var beforeNum = Num;
            if (Num<=num)
            {
                Num = 0;
            }
            else
            {
                Num = Num - num;
            }
            // AfterNum is the clamped result, so BeforeNum minus AfterNum can be smaller than the
            // requested num.
            var dataArg = new ProductSkuEventData
            {
                BeforeNum = beforeNum,
                AfterNum = Num,
                ProductId = this.ProductId,
                ProductSkuId = this.Id,
                StoreFormId = StoreFormId,
                StoreFormItemId = StoreFormItemId
            };
            // AddLocalEvent only queues the event on the aggregate. ABP dispatches it when the
            // entity is saved through a repository, so the SKU must be persisted for handlers to
            // receive it.
            this.AddLocalEvent(dataArg);
            return this;
        }

        /// <summary>
        /// 产品入库
        /// </summary>
        /// <param name="num"></param>
        /// <param name="StoreFormId"></param>
        /// <param name="StoreFormItemId"></param>
        /// <returns></returns>
        public virtual ProductSku InStore(decimal num, Guid StoreFormId, Guid StoreFormItemId)
        {
            var beforeNum = Num;
            // Unlike OutStore, no bound is applied here, and the value is added exactly as given.
            Num = Num + num;
            var dataArg = new ProductSkuEventData
            {
                BeforeNum = beforeNum,
                AfterNum = Num,
                ProductId = this.ProductId,
                ProductSkuId = this.Id,
                StoreFormId = StoreFormId,
                StoreFormItemId = StoreFormItemId
            };
            this.AddLocalEvent(dataArg);
            return this;
        }

        /// <summary>
        /// 产品盘点，自动调整库存数量到盘点数量
        /// </summary>
        /// <param name="num"></param>
        /// <param name="StoreFormId"></param>
        /// <param name="StoreFormItemId"></param>
        /// <returns></returns>
        public virtual ProductSku Check(decimal num, Guid StoreFormId, Guid StoreFormItemId)
        {
            // Check replaces stock rather than adjusting it, and the event carries the counted num
            // as AfterNum. For example, Num 7 counted as 4 gives BeforeNum 7 and AfterNum 4.
            var dataArg = new ProductSkuEventData
            {
                BeforeNum = Num,
                AfterNum = num,
                ProductId = this.ProductId,
                ProductSkuId = this.Id,
                StoreFormId = StoreFormId,
                StoreFormItemId = StoreFormItemId
            };
            this.AddLocalEvent(dataArg);
            Num = num;
            return this;
        }


        /// <summary>
        /// 产品盘点，自动调整库存数量到盘点数量
        /// </summary>
        /// <param name="storeformitem"></param>
        /// <returns></returns>
        public virtual ProductSku Check(StoreFormItem storeformitem)
        {
            // The form and item ids come from the form item itself, from its FormId and Id.
            var dataArg = new ProductSkuEventData
            {
                BeforeNum = Num,
                AfterNum = storeformitem.Num,
                ProductId = this.ProductId,
                ProductSkuId = this.Id,
                StoreFormId = storeformitem.FormId,
                StoreFormItemId = storeformitem.Id
            };
            this.AddLocalEvent(dataArg);

            // Besides the quantity, the count overwrites the batch attributes with the form item's
            // values, nulls included. RoomId, ShelfId, AssetCodes, SupplierId and ProductFactoryId
            // are left unchanged.
            Num = storeformitem.Num;
            ProductionDate = storeformitem.ProductionDate;
            SourceOfWaste  = storeformitem.SourceOfWaste;
            ContainerCount = storeformitem.ContainerCount;
            Container      = storeformitem.Container;
            Warranty       = storeformitem.Warranty;
            WarrantyType   = storeformitem.WarrantyType;
            UnitPrice      = storeformitem.UnitPrice;
            ItemRemark = storeformitem.ItemRemark;
            Weight = storeformitem.Weight;
            WhereTheWasteGoes = storeformitem.WhereTheWasteGoes;
            return this;
        }


        /// <summary>
        /// 获取资产编码列表
        /// </summary>
        /// <returns></returns>
        public virtual List<string> GetAssetCodes()
        {
            // Splits on the separator without trimming or dropping empty entries. For example,
            // "A,B,,C" yields four items, one of them empty.
            return AssetCodes.Split(AssetCodesSeparator).ToList();
        }

        /// <summary>
        /// 移除产品资产编码
        /// </summary>
        /// <param name="assetCodes">资产编码列表，逗号分隔</param>
        public virtual ProductSku RemoveAssets(string assetCodes)
        {
            // An empty removal list leaves AssetCodes untouched. So does an SKU with no codes, so
            // GetAssetCodes is only reached when codes exist.
            if (assetCodes.IsNullOrEmpty())
            {
                return this;
            }
            if (AssetCodes.IsNullOrEmpty())
            {
                return this;
            }
            var codList = GetAssetCodes();
            var removeList = assetCodes.Split(AssetCodesSeparator);
            // RemoveAll drops every occurrence of each requested code, duplicates included.
            // Requested codes that are not present are ignored.
            foreach (var code in removeList)
            {
                codList.RemoveAll(x => x == code);
            }
            // For example, "A,B,C" minus "B" becomes "A,C". Removing every code leaves an empty
            // string rather than null.
            AssetCodes = codList.JoinAsString(AssetCodesSeparator);
            return this;
        }

        /// <summary>
        /// 设置产品资产编码
        /// </summary>
        /// <param name="assetCodes">资产编码列表</param>
        public virtual ProductSku SetAssetCodes(string assetCodes)
        {
            // Empty input is ignored, so this method only ever adds codes and never clears them.
            if (assetCodes.IsNullOrEmpty())
            {
                return this;
            }
            // With no existing codes, the input is stored as given, without trimming or
            // de-duplication.
            if (AssetCodes.IsNullOrEmpty())
            {
                AssetCodes = assetCodes;
            }
            else
            {
                var codList = GetAssetCodes();
                // Only the whole input is trimmed, not each entry. So " A, B" yields "A" and " B",
                // which count as distinct codes.
                var addCodes = assetCodes.Trim().Split(AssetCodesSeparator).ToList();
                foreach (var addCode in addCodes)
                {
                    // AddIfNotContains skips codes already present. For example, existing "A,B"
                    // plus "B,C" gives "A,B,C".
                    codList.AddIfNotContains(addCode);
                }
                AssetCodes = codList.JoinAsString(AssetCodesSeparator);
            }
            return this;
        }

        /// <summary>
        /// Leaves Num at 0 and AssetCodes null. Both have private setters, so afterwards only the
        /// constructors and the stock methods of this class can change them.
        /// </summary>
        public ProductSku()
        {
        }

        /// <summary>
        /// Sets only the location, quantity, date, asset codes and tenant. Warranty, price and
        /// waste attributes stay null, so ExpiredTime is null for SKUs built this way.
        /// </summary>
        public ProductSku(Guid id, Guid productId, Guid roomId, decimal num, DateTime? productionDate = null, Guid? shelfId = null, string assetCodes = null, Guid? tenantId = null)
        {
            Id = id;
            ProductId = productId;
            RoomId = roomId;
            Num = num;
            ProductionDate = productionDate;
            ShelfId = shelfId;
            AssetCodes = assetCodes;
            TenantId = tenantId;
        }

        /// <summary>
        /// Each parameter maps directly onto a property without validation, so num and assetCodes
        /// are stored exactly as passed.
        /// </summary>
        public ProductSku(Guid id, Guid productId, Guid roomId, decimal num, int? _Warranty, WarrantyTypes? _warrantyTypes, decimal? _unitPrice, Guid? productFactoryId = null, Guid? supplierId = null,string itemRemark = null,DateTime? productionDate = null, Guid? shelfId = null, string assetCodes = null, Guid? tenantId = null,
            string mSourceOfWaste = null,
            string mContainer = null,
            float? mContainerCount = null,
            float? mWeight = null,
            string mWhereTheWasteGoes = null)
        {
            Id = id;
            ProductId = productId;
            RoomId = roomId;
            Num = num;
            Warranty = _Warranty;
            WarrantyType = _warrantyTypes;
            UnitPrice = _unitPrice;
            ProductionDate = productionDate;
            ShelfId = shelfId;
            AssetCodes = assetCodes;
            TenantId = tenantId;
            ProductFactoryId = productFactoryId;
            SupplierId = supplierId;
            ItemRemark = itemRemark;
            SourceOfWaste = mSourceOfWaste;
            Container = mContainer;
            ContainerCount = mContainerCount;
            Weight = mWeight;
            WhereTheWasteGoes = mWhereTheWasteGoes;
        }

        /// <summary>
        /// This constructor copies the batch attributes from the form item, Weight included.
        /// </summary>
        public ProductSku(Guid id, Guid? tenantId, StoreFormItem storeformitem)
        {
            // The tenant comes from the caller, not from the form item. Unlike
            // Check(StoreFormItem), this constructor also copies RoomId, ShelfId, AssetCodes,
            // ProductFactoryId and SupplierId.
            Id = id;
            ProductId = storeformitem.ProductId;
            RoomId = storeformitem.RoomId;
            Num = storeformitem.Num;
            Warranty = storeformitem.Warranty;
            WarrantyType = storeformitem.WarrantyType;
            UnitPrice = storeformitem.UnitPrice;
            ProductionDate = storeformitem.ProductionDate;
            ShelfId = storeformitem.ShelfId;
            AssetCodes = storeformitem.AssetCodes;
            TenantId = tenantId;
            ProductFactoryId = storeformitem.ProductFactoryId;
            SupplierId = storeformitem.SupplierId;
            ItemRemark = storeformitem.ItemRemark;
            SourceOfWaste = storeformitem.SourceOfWaste;
            Container = storeformitem.Container;
            ContainerCount = storeformitem.ContainerCount;
            Weight = storeformitem.Weight;
            WhereTheWasteGoes = storeformitem.WhereTheWasteGoes;
        }
        /// <summary>
        /// 保质期
        /// </summary>
        public int? Warranty { get; set; }

        /// <summary>
        /// 保质期类型 W 周  D 天 M 月 Y 年
        /// </summary>
        public WarrantyTypes? WarrantyType { get; set; }

        /// <summary>
        /// 单价，使用当前入库单价
        /// </summary>
        public decimal? UnitPrice { get; set; }

        /// <summary>
        /// 备用字段 
        /// </summary>
        public string ItemRemark { get; set; }

        /// <summary>
        /// 供应商Id
        /// </summary>
        public Guid? SupplierId { get; set; }

        /// <summary>
        /// 产品厂家Id
        /// </summary>
        public Guid? ProductFactoryId { get; set; }

        /// <summary>
        /// 废物来源
        /// </summary>
        public string SourceOfWaste { get; set; }

        /// <summary>
        /// 容器
        /// </summary>
        public string Container { get; set; }

        /// <summary>
        /// 容器数量
        /// </summary>
        public float? ContainerCount { get; set; }

        /// <summary>
        /// 重量
        /// </summary>
        public float? Weight { get; set; }

        /// <summary>
        /// 废物去向
        /// </summary>
        public string WhereTheWasteGoes { get; set; }


        /// <summary>
        /// 过期时间
        /// </summary>
        public DateTime? ExpiredTime
        {
            // Recomputed on every read as ProductionDate plus Warranty units of WarrantyType. If
            // any of the three is missing, the result is null.
            get
            {
                if (!ProductionDate.HasValue || !Warranty.HasValue || !WarrantyType.HasValue)
                    return null;

                DateTime? res = null;
                // Only Day, Month and Year are handled; any other WarrantyType value leaves res
                // null. A production date of 31 January plus 1 Month gives the last day of
                // February, because AddMonths clamps to the month's end.
                switch (WarrantyType.Value)
                {
                    case WarrantyTypes.Day:
                        res = ProductionDate.Value.AddDays(Warranty.Value);
                        break;
                    case WarrantyTypes.Month:
                        res = ProductionDate.Value.AddMonths(Warranty.Value);
                        break;
                    case WarrantyTypes.Year:
                        res = ProductionDate.Value.AddYears(Warranty.Value);
                        break;
                }
                return res;
            }

            // Assigned values are not stored, so reads always reflect the current ProductionDate
            // and warranty fields.
            set { }
        }

        /// <summary>
        /// Repeats the getter's calculation and passes the result to the ExpiredTime setter.
        /// ProductSkuManager calls this right after constructing each new SKU.
        /// </summary>
        public void SetExpired()
        {
            if (ProductionDate.HasValue)
            {
                if (Warranty.HasValue && WarrantyType.HasValue)
                {
                    DateTime? res = null;
                    switch (WarrantyType.Value)
                    {
                        case WarrantyTypes.Day:
                            res = ProductionDate.Value.AddDays(Warranty.Value);
                            break;
                        case WarrantyTypes.Month:
                            res = ProductionDate.Value.AddMonths(Warranty.Value);
                            break;
                        case WarrantyTypes.Year:
                            res = ProductionDate.Value.AddYears(Warranty.Value);
                            break;
                    }
                    ExpiredTime = res;
                }
            }
        }
    }
}
