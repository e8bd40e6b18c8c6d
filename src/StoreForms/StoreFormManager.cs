/*
 * Records stock slips against product SKUs and inventory records, keeps a linked requisition in
 * step, and reverses slips on cancellation. CreateAsync first reads each product's total stock,
 * then, inside a unit of work, moves every line through the SKU manager in the slip's direction,
 * writes one inventory record per product and operation, saves the slip, syncs the requisition and
 * stores per-product snapshots. After that block it publishes asset receive/issue events and one
 * stock-recalculate event per product. The private Sku helpers write the SKU id and before/after
 * quantities back onto each line, and later steps rely on those values. CancelAsync undoes the SKU
 * movement in the opposite direction and subtracts the slip's quantities from the requisition,
 * using the same line matching as creation.
 */
using Jalrinix.SparePartManagement.BusinessLinking;
using Jalrinix.SparePartManagement.Inventories;
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.ProductStocks.Etos;
using Jalrinix.SparePartManagement.RequestFormItems;
using Jalrinix.SparePartManagement.RequestForms;
using Jalrinix.SparePartManagement.StoreRooms;
using Jalrinix.Utility.Date;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Domain.Services;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.EventBus.Local;
using Volo.Abp.Uow;

namespace Jalrinix.SparePartManagement.StoreForms
{
    public class StoreFormManager : DomainService, IStoreFormManager
    {
        private readonly IStoreFormRepository _storeFormRepository;
        private readonly IStoreFormProductSnapshootRespository _storeFormProductSnapshootRespository;
        private readonly IRequestFormRepository _requestFormRepository;
        private readonly IStoreRoomRepository _roomRepository;
        private readonly IInventoryManager _inventoryManager;
        private readonly IProductSkuManager _productSkuManager;
        private readonly IBusinessLinkManager _businessLinkManager;
        private readonly IUnitOfWorkManager _unitOfWorkManager;
        private readonly ILocalEventBus _localEventBus;
        private readonly IDistributedEventBus _distributedEventBus;
        public StoreFormManager(IStoreFormRepository storeFormRepository, IStoreFormProductSnapshootRespository storeFormProductSnapshootRespository, IRequestFormRepository requestFormRepository, IStoreRoomRepository roomRepository, IInventoryManager inventoryManager, IProductSkuManager productSkuManager, IBusinessLinkManager businessLinkManager, IUnitOfWorkManager unitOfWorkManager, ILocalEventBus localEventBus, IDistributedEventBus distributedEventBus)
        {
            _storeFormRepository = storeFormRepository;
            _storeFormProductSnapshootRespository = storeFormProductSnapshootRespository;
            _requestFormRepository = requestFormRepository;
            _roomRepository = roomRepository;
            _inventoryManager = inventoryManager;
            _productSkuManager = productSkuManager;
            _businessLinkManager = businessLinkManager;
            _unitOfWorkManager = unitOfWorkManager;
            _localEventBus = localEventBus;
            _distributedEventBus = distributedEventBus;
        }

        /// <summary>
        /// Unlike the issuing and check-out helpers, this does not require the line to already have
        /// an SKU id. The SKU manager receives the whole line and returns the SKU it stocked and
        /// that SKU's quantity before the change. The line then keeps that SKU's id, the before
        /// quantity, and the SKU's current quantity as AfterNum.
        /// </summary>
        private async Task SkuInStoreAsync(StoreFormItem formItem)
        {
            (ProductSku Sku, decimal BeforeNum) tuple =
                            await _productSkuManager.InStoreAsync(formItem).ConfigureAwait(false);
            formItem.ProductSkuId = tuple.Sku.Id;
            formItem.BeforeNum = tuple.BeforeNum;
            formItem.AfterNum = tuple.Sku.Num;
        }
        /// <summary>
        /// Throws before any stock change when the line has no SKU id. Otherwise it passes the id,
        /// quantity, form id, line id and asset codes, and writes the returned SKU id and
        /// before/after quantities back onto the line.
        /// </summary>
        private async Task SkuOutStoreAsync(StoreFormItem formItem)
        {
            if (!formItem.ProductSkuId.HasValue) { throw new BusinessException(code: "SparePartManagement:00002"); }
            var tuple = await _productSkuManager.OutStoreAsync(formItem.ProductSkuId.Value, formItem.Num, formItem.FormId, formItem.Id, formItem.AssetCodes).ConfigureAwait(false);
            formItem.ProductSkuId = tuple.Sku.Id;
            formItem.BeforeNum = tuple.BeforeNum;
            formItem.AfterNum = tuple.Sku.Num;
        }
        /// <summary>
        /// Follows the same pattern as receiving, and passes the whole line to the SKU manager's
        /// check-in.
        /// </summary>
        private async Task SkuCheckInStoreAsync(StoreFormItem formItem)
        {
            (ProductSku Sku, decimal BeforeNum) tuple =
                await _productSkuManager.CheckInStoreAsync(formItem).ConfigureAwait(false);
            formItem.ProductSkuId = tuple.Sku.Id;
            formItem.BeforeNum = tuple.BeforeNum;
            formItem.AfterNum = tuple.Sku.Num;
        }
        /// <summary>
        /// Like issuing, this needs an existing SKU id and throws the same business error without
        /// one.
        /// </summary>
        private async Task SkuCheckOutStoreAsync(StoreFormItem formItem)
        {
            if (!formItem.ProductSkuId.HasValue) { throw new BusinessException(code: "SparePartManagement:00002"); }
            var tuple = await _productSkuManager.CheckOutStoreAsync(formItem).ConfigureAwait(false);
            formItem.ProductSkuId = tuple.Sku.Id;
            formItem.BeforeNum = tuple.BeforeNum;
            formItem.AfterNum = tuple.Sku.Num;
        }
        /// <summary>
        /// Lines are matched to a requisition item by SKU when the item has one, otherwise by
        /// product and room, otherwise by product alone.
        /// </summary>
        private static List<StoreFormItem> GetLinesOf(StoreForm form, RequestFormItem item)
        {
            // When the item has an SKU, product and room are ignored. Example: an item with no SKU
            // and no room matches every line of its product in any room. An item with no SKU but
            // with room R matches only that product's lines in R.
            return form.Items.Where(x => item.ProductSkuId.HasValue ? x.ProductSkuId == item.ProductSkuId
                : x.ProductId == item.ProductId && (!item.RoomId.HasValue || x.RoomId == item.RoomId)).ToList();
        }
        /// <summary>
        /// Returns without doing anything unless the slip is linked to a requisition and is a take,
        /// return or direct-take slip. isCompulsived forces the requisition to Completed whatever
        /// its quantities say.
        /// </summary>
        private async Task SyncRequestFormStateByStoreFormAsync(StoreForm form, bool isCompulsived = false)
        {
            if (!form.RequestFormId.HasValue) { return; }
            if (form.FormType != StoreFormType.Take && form.FormType != StoreFormType.Return && form.FormType != StoreFormType.TakeDirect) { return; }

            // Details are not loaded here, so the items are loaded explicitly on the next step
            // before the loop reads them.
            var requestForm = await _requestFormRepository.FindAsync(form.RequestFormId.Value, includeDetails: false).ConfigureAwait(false);

            if (requestForm != null)
            {
                await _requestFormRepository.EnsureCollectionLoadedAsync(requestForm, x => x.Items).ConfigureAwait(false);
                foreach (var item in requestForm.Items)
                {
                    // Quantities are added only for these three requisition types. Requisitions of
                    // other types are still checked for completion, saved and linked.
                    if (requestForm.FormType == RequestFormType.Take || requestForm.FormType == RequestFormType.ReturnAndCountIt || requestForm.FormType == RequestFormType.ReturnAndBad)
                    {
                        var matchingLines = GetLinesOf(form, item);
                        // Example: a requisition item for product P with no SKU, and slip lines of
                        // P with quantities 3 and 2, gives AddCompletedNum(5). SKU matching
                        // depends on the ProductSkuId values the Sku helpers wrote onto the lines.
                        item.AddCompletedNum(matchingLines.Sum(x => x.Num));
                        item.UpdateStatusByCompletedNum();
                    }
                }
                requestForm.CheckCompleted();
                // This runs after CheckCompleted, so a forced completion overrides whatever state
                // that call set.
                if (isCompulsived) { requestForm.SetState(RequestFormState.Completed); }
                await _requestFormRepository.UpdateAsync(requestForm, autoSave: true).ConfigureAwait(false);

                // The link records the slip as the entity, titled by its batch, and the
                // requisition as the business, with its title and batch.
                await _businessLinkManager.CreateAsync(
                    entityId: form.Id.ToString(),
                    entityType: form.FormType.ToBusinessLinkType(),
                    businessId: requestForm.Id.ToString(),
                    businessType: requestForm.FormType.ToBusinessLinkType(),
                    entityTitle: form.Batch,
                    businessTitle: requestForm.Title,
                    businessCode: requestForm.Batch,
                    form.TenantId
                 ).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// insert picks between inserting and updating the slip. requestFormIsCompleted is passed
        /// to the requisition sync as forced completion.
        /// </summary>
        public async Task<StoreForm> CreateAsync(StoreForm entity, bool requestFormIsCompleted = false, bool insert = false)
        {
            var productIds = entity.Items.Select(x => x.ProductId).Distinct().ToList();
            List<StoreFormProductSnapshoot> productSnapshoots = new List<StoreFormProductSnapshoot>();
            foreach (var productId in productIds)
            {
                // This is read before the unit of work moves any SKU stock, so it is the product's
                // total stock before this slip. Each snapshot also stores the summed quantity of
                // that product's lines.
                var totalStockBeforeNum = await _productSkuManager.GetTotalStockAsync(productId).ConfigureAwait(false);
                var snap = new StoreFormProductSnapshoot(productId, entity.Id,
                    entity.Items.Where(x => x.ProductId == productId).Sum(x => x.Num), 0, totalStockBeforeNum);
                productSnapshoots.Add(snap);
            }
            // Direction flag: 1 is receiving and 2 is issuing. On a count slip it ends up as the
            // direction of the last line that was a check-in or check-out; it picks the snapshot
            // formula and the asset event of every line that is not itself a check-in or check-out.
            var type = 1;//默认入库
            // requiresNew is false, so this joins an ambient unit of work if one exists. SKU
            // changes, inventory records, the slip, the requisition and the snapshots are then
            // completed together at the end of the block.
            using (var uow = _unitOfWorkManager.Begin(requiresNew: false))
            {
                // On a count slip, a line that is neither a check-in nor a check-out gets no SKU
                // call. Its quantity still feeds the inventory record and the snapshot.
                if (entity.FormType.IsCheckType())
                {
                    foreach (var item in entity.Items)
                    {
                        if (item.IsCheckIn())
                        {
                            type = 1;
                            await SkuCheckInStoreAsync(item).ConfigureAwait(false);
                        }
                        if (item.IsCheckOut())
                        {
                            type = 2;//出库
                            await SkuCheckOutStoreAsync(item).ConfigureAwait(false);
                        }
                    }
                }
                // Every line must already carry an SKU id, or the exception from SkuOutStoreAsync
                // ends the whole operation before the unit of work is completed. The need-return
                // flag is set only after all lines have moved.
                if (entity.FormType.IsOutStore())
                {
                    type = 2;//出库
                              //sku 出库
                    foreach (var item in entity.Items)
                    {
                        await SkuOutStoreAsync(item).ConfigureAwait(false);
                    }
                    entity.CheckAndSetIsNeedReturned();
                }
                if (entity.FormType.IsInStore())
                {
                    type = 1;//入库
                             //sku 入库
                    foreach (var item in entity.Items)
                    {
                        await SkuInStoreAsync(item).ConfigureAwait(false);
                    }
                }
                //库存操作
                var lst = entity.Items.Select(x =>
                {
                    InventoryOperate? action = null;
                    if (entity.FormType.IsCheckType())
                    {
                        if (x.IsCheckIn()) { action = InventoryOperate.StoreIn; }
                        if (x.IsCheckOut()) { action = InventoryOperate.StoreOut; }
                        // This check comes last, so a line that reports only checking is recorded
                        // as Counting even if an earlier check set a direction.
                        if (x.IsOnlyChecking()) { action = InventoryOperate.Counting; }
                    }
                    return Tuple.Create(x.ProductId, entity.FormType.ConvertToInventoryOperateType(action), x);
                }).GroupBy(x => Tuple.Create(x.Item1, x.Item2)).ToList();
                foreach (var item in lst)
                {
                    var productId = item.Key.Item1;
                    var action = item.Key.Item2;
                    await _inventoryManager.CreateAsync(entity.Batch, productId,
                        action, item.Sum(x => x.Item3.Num), entity.OperatorId, entity.OperatorName, entity.OperationTime,
                        false).ConfigureAwait(false);
                }
                // The returned entity replaces the local one, so all later steps use the saved
                // slip.
                if (insert)
                {
                    entity = await _storeFormRepository.InsertAsync(entity, autoSave: true).ConfigureAwait(false);
                }
                else
                {
                    entity = await _storeFormRepository.UpdateAsync(entity, autoSave: true).ConfigureAwait(false);
                }
                // 同步更新领用单
                if (entity.RequestFormId.HasValue)
                {
                    // This runs after the Sku helpers, so the lines already carry the SKU ids used
                    // for matching.
                    await SyncRequestFormStateByStoreFormAsync(entity, requestFormIsCompleted).ConfigureAwait(false);
                }
                foreach (var item in productSnapshoots)
                { 
                    if (!entity.FormType.IsCheckType())
                    {
                        // Example: BeforeNum 10 with lines of the product totalling 4 gives 14
                        // when receiving and 6 when issuing.
                        if (type == 1){ item.AfterNum = item.BeforeNum + entity.Items.Where(x => x.ProductId == item.ProductId).Sum(x => x.Num); }
                        if (type == 2){ item.AfterNum = item.BeforeNum - entity.Items.Where(x => x.ProductId == item.ProductId).Sum(x => x.Num); }
                    }
                    else
                    {
                        // On a count slip, the after quantity is the summed line quantity itself
                        // and does not depend on the stock before.
                        item.AfterNum = entity.Items.Where(x => x.ProductId == item.ProductId).Sum(x => x.Num);
                    }
                    // This insert is not auto-saved and is written when the unit of work
                    // completes.
                    await _storeFormProductSnapshootRespository.InsertAsync(item).ConfigureAwait(false);
                }
                await uow.CompleteAsync().ConfigureAwait(false);
            }
            // Asset events are sent only when some line carries asset codes; each code is paired
            // with the position of its line's room, or null when the room is not found. A
            // check-in or check-out line of a count slip goes under its own direction's event.
            if (entity.Items.Any(x => !x.AssetCodes.IsNullOrWhiteSpace()))
            {
                var roomIds = entity.Items.Select(x => x.RoomId).ToList();
                var rooms = await _roomRepository.GetListAsync(x => roomIds.Contains(x.Id)).ConfigureAwait(false);
                // Example: a count slip has a check-out line A and then a counting line B, so type
                // is 2. B's asset codes then go into the issue event together with A's codes.
                int DirectionOf(StoreFormItem x) => !entity.FormType.IsCheckType() ? type : x.IsCheckIn() ? 1 : x.IsCheckOut() ? 2 : type;
                // Each direction publishes at most one event, and a direction with no asset codes
                // publishes nothing.
                foreach (var direction in new[] { 1, 2 })
                {
                    var eto = new ProductStoreEtoBase
                    {
                        TenantId = entity.TenantId,
                        Assets = entity.Items.Where(x => DirectionOf(x) == direction).SelectMany(x => x.GetAssetCodes().Select(a => new AssetStoreDescriptor
                        {
                            Code = a,
                            Position = rooms.FirstOrDefault(r => r.Id == x.RoomId)?.Position
                        })).ToList(),
                        UserId = entity.CreatorId,
                        Time = entity.CreationTime
                    };
                    if (eto.Assets.Any())
                    {
                        if (direction == 1)
                        {
                            // The event is queued to go out when the current unit of work
                            // completes, not immediately.
                            await _distributedEventBus.PublishAsync(new ProductInStoreEto(eto), onUnitOfWorkComplete: true).ConfigureAwait(false);
                        }
                        if (direction == 2)
                        {
                            await _distributedEventBus.PublishAsync(new ProductOutStoreEto(eto), onUnitOfWorkComplete: true).ConfigureAwait(false);
                        }
                    }
                }
            }
            // One event is published for each distinct product on the slip. The tenant comes from
            // the current tenant, not from the slip.
            foreach (var productId in entity.Items.Select(x => x.ProductId).Distinct().ToList())
            {
                Logger.LogInformation($"发布库存重新计算事件[{productId}]");
                await _localEventBus.PublishAsync(new ProductStockRecalculateEventData
                {
                    TenantId = CurrentTenant.Id,
                    ProductId = productId
                }, onUnitOfWorkComplete: true).ConfigureAwait(false);
            }
            return entity;
        }

        /// <summary>
        /// The sequence is the count of forms with CreationTime at or after `today`, plus one,
        /// padded to four digits. Example: 12 forms so far gives "SF" + yyyyMMdd + "0013". PadLeft
        /// never truncates, so counts past 9999 produce a longer number.
        /// </summary>
        public async Task<string> NextBatchAsync()
        {
            var today = Clock.Now.Begin();
            var queryable = await _storeFormRepository.GetQueryableAsync().ConfigureAwait(false);
            queryable = queryable.Where(x => x.CreationTime >= today);
            var cnt = await AsyncExecuter.CountAsync(queryable).ConfigureAwait(false);
            var prefix = today.ToString("yyyyMMdd");
            var nummber = (cnt + 1).ToString().PadLeft(4, '0');
            return $"SF{prefix}{nummber}";
        }

        /// <summary>
        /// Both checks throw before anything changes, and both use the same error code with the
        /// slip's type description as data.
        /// </summary>
        public async Task<StoreForm> CancelAsync(Guid formId, Guid userId)
        {
            var entity = await _storeFormRepository.GetAsync(formId).ConfigureAwait(false);
            // 检查单据是否允许作废
            if (!entity.IsAllowedCancel())
            {
                Logger.LogWarning($"当前单据{formId}的类型不允许作废，只允许入库出库单！");
                throw new BusinessException(code: "SparePartManagement:00017")
                     .WithData("FromType", entity.FormType.GetDescription());
            }
            if (entity.Items.Any(x => !x.ProductSkuId.HasValue))
            {
                Logger.LogWarning($"当前单据{formId}明细没有找到SKUID，无法作废");
                throw new BusinessException(code: "SparePartManagement:00017")
                     .WithData("FromType", entity.FormType.GetDescription());
            }
            // requiresNew is true, so the cancellation commits in its own unit of work, separate
            // from any work the caller has open.
            using (var uow = _unitOfWorkManager.Begin(requiresNew: true))
            {
                // 修改状态
                await _inventoryManager.CancelAsync(userId, entity.Batch, null).ConfigureAwait(false);
                //处理数据
                foreach (var item in entity.Items)
                {
                    if (item.ProductSkuId != null)
                    {
                        // Receiving slips are reversed by issuing the quantity back out, with the
                        // line's asset codes. Every other allowed slip type is reversed by
                        // receiving it back. Example: a receiving line of 5 lowers its SKU by 5.
                        if (entity.FormType.IsInStore())
                        {
                            await _productSkuManager.OutStoreAsync(item.ProductSkuId.Value, item.Num, item.FormId, item.Id, item.AssetCodes).ConfigureAwait(false);
                        }
                        else
                        {
                            await _productSkuManager.InStoreAsync(item.ProductSkuId.Value, item.Num, item.FormId, item.Id).ConfigureAwait(false);
                        }
                    }
                }
                // 更新单据状态
                entity.Cancel(userId, Clock.Now);
                // 同步更新领用单
                if (entity.RequestFormId != null)
                {
                    var requestForm = await _requestFormRepository.FindAsync(entity.RequestFormId.Value).ConfigureAwait(false);
                    if (requestForm != null)
                    {
                        foreach (var item in requestForm.Items)
                        {
                            // Requisition items are reduced by the matching used when the slip was
                            // created, and the request form type is not checked here.
                            var sumFormItems = GetLinesOf(entity, item).Sum(x => x.Num);
                            // Example: an item with 5 completed, matched by slip lines totalling
                            // 3, ends with 2 completed.
                            item.AddCompletedNum(-sumFormItems);
                            item.UpdateStatusByCompletedNum();
                        }
                        // A completed requisition that is no longer fully taken goes back to reviewed.
                        if (requestForm.State == RequestFormState.Completed && requestForm.Items.Any(x => x.Status != RequestFormItemStatus.AllCompleted))
                        {
                            requestForm.SetState(RequestFormState.Reviewed);
                        }
                        // This update is not auto-saved and is written when this unit of work
                        // completes.
                        await _requestFormRepository.UpdateAsync(requestForm).ConfigureAwait(false);
                    }
                }
                await uow.CompleteAsync().ConfigureAwait(false);
            }
            // After the cancellation commits, each distinct product gets the same recalculate
            // event as on creation.
            foreach (var productId in entity.Items.Select(x => x.ProductId).Distinct().ToList())
            {
                Logger.LogInformation($"发布库存重新计算事件[{productId}]");
                await _localEventBus.PublishAsync(new ProductStockRecalculateEventData
                {
                    TenantId = CurrentTenant.Id,
                    ProductId = productId
                }, onUnitOfWorkComplete: true).ConfigureAwait(false);
            }
            return entity;
        }
    }
}
