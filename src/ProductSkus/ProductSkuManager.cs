/*
 * A domain service that applies store form operations to ProductSku batches and persists them
 * through the SKU repository. Inbound and count-in calls routed through SkuInStore first look up a
 * batch by sku id, then by product, room, production date and shelf, and create one if neither
 * finds it. Outbound and count-out calls load the SKU by id and refuse quantities above current
 * stock. New batches are inserted and announced by publishing a ProductSkuEventData with before
 * quantity 0 on the local event bus; changes to existing batches raise their event from the
 * entity. TryOutStoreAsync only plans an outbound split across batches, oldest production date
 * first, without changing stock.
 */
using Jalrinix.SparePartManagement.StoreForms;
using Volo.Abp;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using Volo.Abp.EventBus.Local;
using Volo.Abp.Uow;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalrinix.SparePartManagement.ProductSkus
{
    /// <summary>
    /// 产品SKU领域服务
    /// </summary>
    public class ProductSkuManager : DomainService, IProductSkuManager
    {
        /// <summary>
        /// Used only to publish the creation event for a newly inserted SKU. Changes to existing
        /// SKUs raise their events through the entity instead.
        /// </summary>
        private readonly LocalEventBus _localEventBus;
        private readonly IProductSkuRepository _productSkuRepository;
        public ProductSkuManager(
            LocalEventBus _localEventBus, IProductSkuRepository productSkuRepository
        )
        {
            this._localEventBus = _localEventBus;
            _productSkuRepository = productSkuRepository;
        }

        /// <summary>
        /// 产品SKU创建
        /// </summary>
        /// <param name="productId">产品Id</param>
        /// <param name="roomId">仓库Id</param>
        /// <param name="num">数量</param>
        /// <param name="storeFormId">入库单Id</param>
        /// <param name="storeFormItemid">入库单项Id</param>
        /// <param name="productionDate">生产日期</param>
        /// <param name="shelfId">货架Id</param>
        /// <param name="assetCodes">资产编码列表</param>
        [UnitOfWork]
        public async Task<ProductSku> CreateAsync(Guid productId, Guid roomId, decimal num, Guid storeFormId, Guid storeFormItemid, DateTime? productionDate = null, Guid? shelfId = null, string assetCodes = null)
        {


            // The tenant comes from the ambient CurrentTenant, not from a parameter.
            var productSku = new ProductSku(GuidGenerator.Create(), productId, roomId, num, productionDate, shelfId, assetCodes, CurrentTenant.Id);

            productSku.SetExpired();

            // With autoSave true the insert is saved immediately, so the row is stored before the
            // creation event is published.
            var _sku = await _productSkuRepository.InsertAsync(productSku, true).ConfigureAwait(false);
            // A new SKU has no prior stock, so BeforeNum is fixed at 0 and AfterNum is the created
            // quantity. The event is published here because the constructors raise none.
            var dataArg = new ProductSkuEventData
            {
                AfterNum = num,
                BeforeNum = 0,
                ProductId = productId,
                ProductSkuId = _sku.Id,
                StoreFormId = storeFormId,
                StoreFormItemId = storeFormItemid
            };
            await this._localEventBus.PublishAsync(dataArg).ConfigureAwait(false);

            return _sku;




        }
        /// <summary>
        /// 产品SKU创建
        /// </summary>
        /// <param name="storeFormItem">入库单项</param>
        public async Task<ProductSku> CreateAsync(StoreFormItem storeFormItem)
        {

            // Same flow as the overload above, except the StoreFormItem constructor copies every
            // attribute from the form item.
            var productSku = new ProductSku(GuidGenerator.Create(), CurrentTenant.Id, storeFormItem);

            productSku.SetExpired();

            var _sku = await _productSkuRepository.InsertAsync(productSku, true).ConfigureAwait(false);
            var dataArg = new ProductSkuEventData
            {
                AfterNum = storeFormItem.Num,
                BeforeNum = 0,
                ProductId = storeFormItem.ProductId,
                ProductSkuId = _sku.Id,
                StoreFormId = storeFormItem.FormId,
                StoreFormItemId = storeFormItem.Id
            };
            await this._localEventBus.PublishAsync(dataArg).ConfigureAwait(false);

            return _sku;

        }


        /// <summary>
        /// 根据产品Id,仓库Id，生产日期，货架Id查询产品sku
        /// </summary>
        /// <param name="productId">产品Id</param>
        /// <param name="roomId">仓库Id</param>
        /// <param name="productionDate">生产日期</param>
        /// <param name="shelfId">货架Id</param>
        public async Task<ProductSku> FindAsync(Guid productId, Guid roomId, DateTime? productionDate = null, Guid? shelfId = null)
        {
            // All four keys are compared for equality. A null productionDate or shelfId therefore
            // matches only SKUs whose field is also null. If several SKUs match, the first row
            // returned is used.
            return await _productSkuRepository.FirstOrDefaultAsync(x => x.ProductId == productId && x.RoomId == roomId
            && x.ProductionDate == productionDate && x.ShelfId == shelfId).ConfigureAwait(false);
        }

        /// <summary>
        /// 汇总查询 指定产品ID的库存总数
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        
        public async Task<decimal> GetTotalStockAsync(Guid productId)
        {
            // Delegates to the repository's SumAsync for this product.
            return await _productSkuRepository.SumAsync(productId).ConfigureAwait(false);
        }

        /// <summary>
        /// SKU盘点入库
        /// </summary>
        /// <param name="skuId"></param>
        /// <param name="productId"></param>
        /// <param name="roomId"></param>
        /// <param name="num">盘点数量</param>
        /// <param name="storeFormId">盘点单Id</param>
        /// <param name="storeFormItemid">盘点单详情Id</param>
        /// <param name="productionDate"></param>
        /// <param name="shelfId"></param>
        /// <param name="assetCodes">资产编码</param>
        /// <returns>sku和盘点前的库存数量</returns>
        public async Task<(ProductSku Sku, decimal BeforeNum)> CheckInStoreAsync(Guid? skuId, Guid productId, Guid roomId, decimal num, Guid storeFormId,/*盘点单Id*/ Guid storeFormItemid,/*盘点单详情Id*/ DateTime? productionDate = null, Guid? shelfId = null, string assetCodes = null)
        {
            // isCheck true makes an existing SKU's quantity be replaced by num rather than
            // increased.
            return await SkuInStore(skuId, productId, roomId, num, storeFormId, storeFormItemid, productionDate, shelfId, assetCodes, true).ConfigureAwait(false);
        }

        public async Task<(ProductSku Sku, decimal BeforeNum)> CheckInStoreAsync(StoreFormItem storeformitem)
        {
            return await SkuInStore(storeformitem, true).ConfigureAwait(false);
        }
        /// <summary>
        /// SKU盘点出库
        /// </summary>
        /// <param name="skuId"></param>
        /// <param name="num">盘点数量</param>
        /// <param name="storeFormId">盘点单Id</param>
        /// <param name="storeFormItemid">盘点单详情Id</param>
        /// <param name="assetCodes">资产编码</param>
        /// <returns>sku和盘点前的库存数量</returns>
        public async Task<(ProductSku Sku, decimal BeforeNum)> CheckOutStoreAsync(Guid skuId, decimal num, Guid storeFormId, /*盘点单Id*/ Guid storeFormItemid,/*盘点单详情Id*/ string assetCodes = null)
        {
            // Counting out still runs SkuOutStore's stock guard, so a counted num above current
            // stock throws. A lower num sets stock to that num rather than subtracting it: stock
            // 10 counted as 3 becomes 3.
            return await SkuOutStore(skuId, num, storeFormId, storeFormItemid, assetCodes, true).ConfigureAwait(false);
        }
        /// <summary>
        /// 盘点出库单项
        /// </summary>
        /// <param name="storeformitem"></param>
        /// <returns></returns>
        public async Task<(ProductSku Sku, decimal BeforeNum)> CheckOutStoreAsync(StoreFormItem storeformitem)
        {
            return await SkuOutStore(storeformitem, true).ConfigureAwait(false);
        }

        /// <summary>
        /// 产品入库
        /// </summary>
        /// <param name="skuId">Sku Id</param>
        /// <param name="productId">产品Id</param>
        /// <param name="roomId">仓库Id</param>
        /// <param name="num">入库数量</param>
        /// <param name="storeFormId">入库单Id</param>
        /// <param name="storeFormItemid">入库单项Id</param>
        /// <param name="productionDate">生产日期</param>
        /// <param name="shelfId">货架Id</param>
        /// <param name="assetCodes">资产编码</param>
        /// <returns>sku和入库前的库存数量</returns>
        public async Task<(ProductSku Sku, decimal BeforeNum)> InStoreAsync(Guid? skuId, Guid productId, Guid roomId, decimal num, Guid storeFormId,/*入库单Id*/ Guid storeFormItemid,/*入库单详情Id*/ DateTime? productionDate = null, Guid? shelfId = null, string assetCodes = null)
        {
            return await SkuInStore(skuId, productId, roomId, num, storeFormId, storeFormItemid, productionDate, shelfId, assetCodes).ConfigureAwait(false);
        }

        /// <summary>
        /// 入库单 货架库存处理
        /// </summary>
        /// <param name="storeformItem"></param>
        /// <returns></returns>
        public async Task<(ProductSku Sku, decimal BeforeNum)> InStoreAsync(StoreFormItem storeformItem)
        {
            return await SkuInStore(storeformItem).ConfigureAwait(false);
        }


        /// <summary>
        /// 产品出库
        /// </summary>
        /// <param name="skuId">产品SkuId</param>
        /// <param name="num">出库数量</param>
        /// <param name="storeFormId">入库单Id</param>
        /// <param name="storeFormItemid">入库单项Id</param>
        /// <param name="assetCodes">资产编码</param>
        /// <returns>sku和出库前的库存数量</returns>
        public async Task<(ProductSku Sku, decimal BeforeNum)> OutStoreAsync(Guid skuId, decimal num, Guid storeFormId,/*入库单Id*/ Guid storeFormItemid,/*入库单详情Id*/ string assetCodes = null)
        {
            return await SkuOutStore(skuId, num, storeFormId, storeFormItemid, assetCodes).ConfigureAwait(false);
        }

        private async Task<(ProductSku, decimal)> SkuInStore(Guid? skuId, Guid productId, Guid roomId, decimal num, Guid storeFormId,/*入库单Id*/ Guid storeFormItemid,/*入库单详情Id*/ DateTime? productionDate, Guid? shelfId, string assetCodes, bool isCheck = false /*是否是盘点操作*/)
        {
            // At least one locator is required. A call with neither a shelf nor a sku id fails
            // with error SparePartManagement:00011 before any lookup.
            if (!shelfId.HasValue && !skuId.HasValue)
            {
                throw new BusinessException("SparePartManagement:00011");
            }
            ProductSku entity = null;
            if (skuId.HasValue)
            {
                // ABP's GetAsync throws when no SKU has this id, so an unknown skuId fails rather
                // than falling back to the shelf lookup.
                entity = await _productSkuRepository.GetAsync(skuId.Value).ConfigureAwait(false);
            }
            // The shelf key lookup runs only when no SKU was loaded by id.
            if (shelfId.HasValue && entity == null)
            {
                // Matches by exact product, room, production date and shelf, as FindAsync does.
                entity = await FindAsync(productId, roomId, productionDate, shelfId).ConfigureAwait(false);
            }
            decimal beforeNum = 0;
            // With no match, a new SKU is created holding num and beforeNum stays 0. In count mode
            // this gives the same stock as counting from zero.
            if (entity == null)
            {
                entity = await CreateAsync(productId, roomId, num, storeFormId, storeFormItemid, productionDate, shelfId, assetCodes).ConfigureAwait(false);
            }
            else
            {
                // beforeNum is read before Check or InStore changes Num, so the caller receives
                // the pre-operation stock.
                beforeNum = entity.Num;
                if (isCheck)
                {
                    entity.Check(num, storeFormId, storeFormItemid);
                }
                else
                {
                    entity.InStore(num, storeFormId, storeFormItemid);
                }
                // Asset codes are merged in after the quantity change. Empty input adds nothing.
                entity.SetAssetCodes(assetCodes);
                // Saved with autoSave true, so the change is written before the method returns.
                entity = await _productSkuRepository.UpdateAsync(entity, true).ConfigureAwait(false);
            }

            return (entity, beforeNum);
        }
        private async Task<(ProductSku, decimal)> SkuInStore(StoreFormItem storformitem, bool isCheck = false)
        {
            // Same rule as the id-based overload: a form item with neither ShelfId nor
            // ProductSkuId is rejected.
            if (!storformitem.ShelfId.HasValue)
            {
                if (!storformitem.ProductSkuId.HasValue)
                {
                    throw new BusinessException("SparePartManagement:00011");
                }
            }
            ProductSku entity = null;
            if (storformitem.ProductSkuId.HasValue)
            {
                entity = await _productSkuRepository.GetAsync(storformitem.ProductSkuId.Value).ConfigureAwait(false);
            }
            // As in the overload above, the shelf lookup runs only when no SKU was loaded by id.
            if (storformitem.ShelfId.HasValue&&entity==null)
            {
                entity = await FindAsync(storformitem.ProductId,
                    storformitem.RoomId, storformitem.ProductionDate, storformitem.ShelfId).ConfigureAwait(false);
            }
            // Taken before any change: 0 when a new SKU will be created, otherwise the current
            // stock.
            decimal beforeNum = entity == null ? 0 : entity.Num;
            if (entity == null)
            {
                // Creation copies every attribute from the form item, and isCheck has no effect on
                // this branch.
                entity = await CreateAsync(storformitem).ConfigureAwait(false);
            }
            else
            {

                if (isCheck)
                {
                    // In count mode the batch attributes are also overwritten from the form item;
                    // a plain inbound only adds quantity.
                    entity.Check(storformitem);
                }
                else
                {
                    entity.InStore(storformitem.Num, storformitem.FormId, storformitem.Id);
                }
                entity.SetAssetCodes(storformitem.AssetCodes);
                entity = await _productSkuRepository.UpdateAsync(entity, true).ConfigureAwait(false);
            }
            return (entity, beforeNum);
        }
        private async Task<(ProductSku, decimal)> SkuOutStore(Guid skuId, decimal num, Guid storeFormId, Guid storeFormItemid, string assetCodes,bool isCheck =false)
        {
            // GetAsync throws for an unknown id, so every outbound requires an existing SKU.
            var entity = await _productSkuRepository.GetAsync(skuId).ConfigureAwait(false);
            var beforeNum = entity.Num;
            // Requests above current stock are rejected, with the requested and current amounts
            // attached. For example, stock 5 asked for 8 throws, while asking for exactly 5 passes
            // and leaves 0. Because this runs first, OutStore's zero clamp is never reached from
            // this path.
            if (entity.Num < num)
            {
                throw new BusinessException("SparePartManagement:00001").WithData("OutStoreNum", num).WithData("CurrentNum", entity.Num);
            }
            if (isCheck)
            {
                entity.Check(num, storeFormId, storeFormItemid);
            }
            else
            {
                entity.OutStore(num, storeFormId, storeFormItemid);
            }
            // Codes listed for this operation are removed after the quantity change. An empty list
            // leaves the codes unchanged.
            entity.RemoveAssets(assetCodes);
            entity = await _productSkuRepository.UpdateAsync(entity, true).ConfigureAwait(false);
            return (entity, beforeNum);
        }
        private async Task<(ProductSku, decimal)> SkuOutStore(StoreFormItem storeformItem, bool isCheck = false)
        {
            // The SKU is located by the form item's ProductSkuId.
            var entity = await _productSkuRepository.GetAsync(storeformItem.ProductSkuId??Guid.Empty).ConfigureAwait(false);
            var beforeNum = entity.Num;
            // The same guard as the id-based overload, with the form item's Num as the requested
            // amount.
            if (entity.Num < storeformItem.Num)
            {
                throw new BusinessException("SparePartManagement:00001").WithData("OutStoreNum", storeformItem.Num).WithData("CurrentNum", entity.Num);
            }
            if (isCheck)
            {
                entity.Check(storeformItem);
            }
            else
            {
                entity.OutStore(storeformItem.Num, storeformItem.FormId, storeformItem.Id);
            }
            entity.RemoveAssets(storeformItem.AssetCodes);
            entity = await _productSkuRepository.UpdateAsync(entity, true).ConfigureAwait(false);
            return (entity, beforeNum);
        }
        /// <summary>
        /// 产品入库（指定Sku）
        /// </summary>
        /// <param name="id"></param>
        /// <param name="num"></param>
        /// <param name="storeFormId">入库单Id</param>
        /// <param name="storeFormItemid">入库单详情Id</param>
        /// <returns>sku和入库前的库存数量</returns>
        public async Task<(ProductSku Sku, decimal BeforeNum)> InStoreAsync(Guid id, decimal num, Guid storeFormId,/*入库单Id*/ Guid storeFormItemid)
        {

            // FindAsync returns null instead of throwing, so an unknown id yields (null, 0) and
            // nothing changes.
            var entity = await _productSkuRepository.FindAsync(id).ConfigureAwait(false);
            var beforeNum = entity?.Num ?? 0;
            if (entity != null)
            {
                entity.InStore(num, storeFormId, storeFormItemid);
                // autoSave false leaves the save to the surrounding unit of work, unlike the other
                // stock methods here.
                await _productSkuRepository.UpdateAsync(entity, false).ConfigureAwait(false);
            }
            return (entity, beforeNum);
        }



        /// <summary>
        /// 试图根据产品Id和仓库Id 根据生产日期进行排序获取产品sku列表
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="roomId"></param>
        /// <param name="num">需要出库的数量</param>
        public async Task<SkuOutStoreModel> TryOutStoreAsync(Guid productId, Guid roomId, decimal num)
        {


            // Only reads SKUs and builds a plan; no stock is changed or saved.
            var skus = await _productSkuRepository.GetListAsync(productId: productId, roomId: roomId).ConfigureAwait(false);
            SkuOutStoreModel res = new SkuOutStoreModel
            {
                RemainNum = num,
                SkuOutNums = new List<SkuOutNumModel>()
            };
            // Oldest production date comes first, and SKUs without a date sort before dated ones.
            // Among equal dates, the SKU with the larger stock is used first.
            var list = skus.OrderBy(x => x.ProductionDate).ThenByDescending(x => x.Num).ToList();
            int index = 0;
            // Each SKU contributes the smaller of its stock and the amount still needed. For
            // example, needing 10 from stocks 6 and 8 plans 6, then 4.
            while (num > 0 && index < list.Count)
            {
                var sku = list[index];
                if (sku.Num >= num)
                {
                    res.SkuOutNums.Add(new SkuOutNumModel()
                    {
                        Num = num,
                        ProductSku = sku
                    });
                }
                else
                {
                    res.SkuOutNums.Add(new SkuOutNumModel()
                    {
                        Num = sku.Num,
                        ProductSku = sku
                    });
                }
                // The SKU's whole stock is subtracted even when only part was planned, so num can
                // go negative after the last SKU taken. In the example above, 4 minus 8 gives -4.
                num -= sku.Num;
                index++;
            }

            // A negative remainder is reported as 0, so RemainNum is the amount the listed SKUs
            // cannot cover. For example, needing 10 from stocks 3 and 2 leaves 5.
            res.RemainNum = num >= 0 ? num : 0;


            return res;
        }


    }


    /// <summary>
    /// Result of TryOutStoreAsync: the uncovered shortfall, plus the per-SKU amounts to take in the
    /// order they were chosen.
    /// </summary>
    public class SkuOutStoreModel
    {
        public decimal RemainNum { get; set; }
        public List<SkuOutNumModel> SkuOutNums { get; set; }
    }
    /// <summary>
    /// Num is the amount planned from this SKU and never exceeds that SKU's stock at planning time.
    /// </summary>
    public class SkuOutNumModel
    {
        public decimal Num { get; set; }
        public ProductSku ProductSku { get; set; }
    }
}
