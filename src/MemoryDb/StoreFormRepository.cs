/*
 * Answers StoreForm queries from the in-memory store through three filter paths. ApplyFilter
 * serves the general list and count. ApplyProductFilter serves per-product lists, which pair each
 * form with its snapshots. ApplyItemFilter flattens valid forms into form-and-line pairs for
 * GetItemListAsync, which also totals quantities per product against SKU stock. Each list method
 * has a count method built on the same filter, and sorting uses Dynamic LINQ strings before
 * PageBy. Only the lines' navigations are filled, by FillDetails from Id lookups, and only after
 * paging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.Products;
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.StoreForms;
using Jalrinix.SparePartManagement.StoreForms.Models;
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Jalrinix.SparePartManagement.StoreRooms;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.MemoryDb;

namespace Jalrinix.SparePartManagement.MemoryDb
{
    public class StoreFormRepository : MemoryDbRepository<StoreForm, Guid>, IStoreFormRepository, ITransientDependency
    {
        /// <summary>
        /// Puts the latest operation time first; the newest creation time breaks ties.
        /// </summary>
        private const string DefaultSorting = nameof(StoreForm.OperationTime) + " desc, " + nameof(StoreForm.CreationTime) + " desc";

        /// <summary>
        /// The pairs being sorted hold the form under StoreForm, so the property paths carry that
        /// prefix.
        /// </summary>
        private const string DefaultItemSorting = "StoreForm." + nameof(StoreForm.OperationTime) + " desc, StoreForm." + nameof(StoreForm.CreationTime) + " desc";

        public virtual async Task<StoreForm?> GetLastOrNullAsync(bool includeDetails = true, CancellationToken cancellationToken = default)
        {
            // Picks the most recently created form, invalid forms included; an empty store gives
            // null.
            var form = (await GetQueryableAsync()).OrderByDescending(e => e.CreationTime).FirstOrDefault();
            if (form != null && includeDetails)
            {
                // Only the form's lines get their navigations filled; the form itself is returned
                // as stored.
                FillDetails(form.Items);
            }

            return form;
        }

        public virtual async Task<bool> HasRoomIdAsync(Guid roomId)
        {
            // True if any line of any form, including invalid ones, uses the room.
            return (await GetQueryableAsync()).Any(e => e.Items.Any(i => i.RoomId == roomId));
        }

        public virtual async Task<List<StoreFormWithProductSnapshoot>> GetListByProductAsync(
            Guid? productId,
            DateTime? begin,
            DateTime? end,
            Guid? roomId = null,
            bool containsInvalid = false,
            string? sorting = null,
            int skipCount = 0,
            int maxResultCount = int.MaxValue,
            bool includeDetails = false)
        {
            // Forms are filtered, sorted and paged first; snapshots are attached only to the forms
            // on the page.
            var forms = ApplyProductFilter(await GetQueryableAsync(), productId, begin, end, roomId, containsInvalid)
                .OrderBy(string.IsNullOrWhiteSpace(sorting) ? DefaultSorting : sorting)
                .PageBy(skipCount, maxResultCount)
                .ToList();
            if (includeDetails)
            {
                FillDetails(forms.SelectMany(f => f.Items));
            }

            // Without a productId every snapshot is loaded, and each form then collects its own by
            // FormId through a scan of that list. A form with none gets an empty list.
            var snapshots = Query<StoreFormProductSnapshoot>().WhereIf(productId.HasValue, s => s.ProductId == productId).ToList();
            return forms.Select(f => new StoreFormWithProductSnapshoot
            {
                Form = f,
                Snapshoots = snapshots.Where(s => s.FormId == f.Id).ToList()
            }).ToList();
        }

        public virtual async Task<int> GetCountByProductAsync(
            Guid? productId,
            DateTime? begin,
            DateTime? end,
            Guid? roomId = null,
            bool containsInvalid = false,
            bool includeDetails = false)
        {
            // Counts forms with the same product filter; includeDetails has no effect on the
            // count.
            return ApplyProductFilter(await GetQueryableAsync(), productId, begin, end, roomId, containsInvalid).Count();
        }

        public virtual async Task<List<StoreForm>> GetListAsync(
            string? filterText = null,
            string? batch = null,
            Guid? requestFormId = null,
            StoreFormType[]? formType = null,
            Guid? operatorId = null,
            DateTime? operationTimeMin = null,
            DateTime? operationTimeMax = null,
            Guid? roomId = null,
            Guid? organizationUnitId = null,
            bool? isReturned = null,
            bool? isNeedReturn = null,
            bool? isReturnedMaterial = null,
            Guid? creatorId = null,
            string? assetCode = null,
            Guid? deviceId = null,
            bool isInvalid = false,
            string? sorting = null,
            int maxResultCount = int.MaxValue,
            int skipCount = 0,
            bool includeDetails = false, CancellationToken cancellationToken = default)
        {
            // isInvalid is always applied, so the default false lists only valid forms and true
            // lists only invalid ones.
            var forms = ApplyFilter(await GetQueryableAsync(), filterText, batch, requestFormId, formType, operatorId,
                    operationTimeMin, operationTimeMax, roomId, organizationUnitId, isReturned, isNeedReturn,
                    isReturnedMaterial, creatorId, assetCode, deviceId, isInvalid)
                .OrderBy(string.IsNullOrWhiteSpace(sorting) ? DefaultSorting : sorting)
                .PageBy(skipCount, maxResultCount)
                .ToList();
            if (includeDetails)
            {
                // Lines on the page get product, SKU, room and area; fields on the forms
                // themselves are left as stored.
                FillDetails(forms.SelectMany(f => f.Items));
            }

            return forms;
        }

        public virtual async Task<long> GetCountAsync(
            string? filterText = null,
            string? batch = null,
            Guid? requestFormId = null,
            StoreFormType[]? formType = null,
            Guid? operatorId = null,
            DateTime? operationTimeMin = null,
            DateTime? operationTimeMax = null,
            Guid? roomId = null,
            Guid? organizationUnitId = null,
            bool? isReturned = null,
            bool? isNeedReturn = null,
            bool? isReturnedMaterial = null,
            Guid? creatorId = null,
            string? assetCode = null,
            Guid? deviceId = null,
            bool isInvalid = false, CancellationToken cancellationToken = default)
        {
            // Counts with exactly the same filter as GetListAsync, without sorting or paging.
            return ApplyFilter(await GetQueryableAsync(), filterText, batch, requestFormId, formType, operatorId,
                operationTimeMin, operationTimeMax, roomId, organizationUnitId, isReturned, isNeedReturn,
                isReturnedMaterial, creatorId, assetCode, deviceId, isInvalid).LongCount();
        }

        /// <summary>
        /// The lines of the valid forms that match, paged, and per product the quantities on the
        /// in-store and out-store forms among all those lines with the SKU stock (in the room and
        /// room area when given). A sorting on a count field sorts the figures; any other sorting
        /// sorts the lines.
        /// </summary>
        public virtual async Task<(List<ProductStoreData>, List<StoreFormWithItemModel>)> GetItemListAsync(
            Guid? productId = null,
            Guid? roomId = null,
            Guid? roomAreaId = null,
            DateTime? storeFromOperationBeginTime = null,
            DateTime? storeFromOperationEndTime = null,
            string? sorting = null,
            int skipCount = 0,
            int maxResultCount = int.MaxValue)
        {
            // All matching lines are loaded, not just one page, because the per-product figures
            // are computed over every line.
            var lines = ApplyItemFilter(await GetQueryableAsync(), productId, roomId, roomAreaId,
                storeFromOperationBeginTime, storeFromOperationEndTime).ToList();
            // With a productId given, that product always gets a figure, even with zero lines.
            // Otherwise only products that appear on some line get one.
            var productIds = productId.HasValue
                ? new List<Guid> { productId.Value }
                : lines.Select(l => l.StoreFormItem.ProductId).Distinct().ToList();
            // The stock figure uses SKUs in the given room and room area only when those are
            // given. The time range has no effect on this figure.
            var skus = Query<ProductSku>()
                .WhereIf(roomId.HasValue, s => s.RoomId == roomId)
                .WhereIf(roomAreaId.HasValue, s => s.ShelfId == roomAreaId)
                .ToList();
            // Example: product P has in-store lines of 5 and 3 and an out-store line of 2, and
            // matching SKUs hold 4 and 6. That gives InStoreCount 8, OutStoreCount 2 and
            // TotalCount 10. A line whose form type is neither in-store nor out-store adds to
            // neither count.
            var figures = productIds.Select(id => new ProductStoreData
            {
                ProductId = id,
                InStoreCount = lines.Where(l => l.StoreFormItem.ProductId == id && l.StoreForm.FormType.IsInStore()).Sum(l => l.StoreFormItem.Num),
                OutStoreCount = lines.Where(l => l.StoreFormItem.ProductId == id && l.StoreForm.FormType.IsOutStore()).Sum(l => l.StoreFormItem.Num),
                TotalCount = skus.Where(s => s.ProductId == id).Sum(s => s.Num)
            }).AsQueryable();

            // When the sorting names a count field it applies to the figures, and the lines fall
            // back to DefaultItemSorting.
            var isCountSorting = StoreFromCount.IsCountFieldSorting(sorting);
            // A blank sorting also uses DefaultItemSorting. Paging applies only to the lines and
            // never to the figures.
            var page = lines.AsQueryable()
                .OrderBy(isCountSorting || string.IsNullOrWhiteSpace(sorting) ? DefaultItemSorting : sorting)
                .PageBy(skipCount, maxResultCount)
                .ToList();
            // Details are filled only for lines on the page, after paging.
            FillDetails(page.Select(l => l.StoreFormItem));
            // Figures are ordered by ProductId unless the sorting is a count field.
            return (figures.OrderBy(isCountSorting ? sorting : nameof(ProductStoreData.ProductId)).ToList(), page);
        }

        public virtual async Task<int> GetItemCountAsync(
            Guid? productId = null,
            Guid? roomId = null,
            Guid? roomAreaId = null,
            DateTime? storeFromOperationBeginTime = null,
            DateTime? storeFromOperationEndTime = null)
        {
            // Counts lines, not forms, using the same flattening and filters as GetItemListAsync.
            return ApplyItemFilter(await GetQueryableAsync(), productId, roomId, roomAreaId,
                storeFromOperationBeginTime, storeFromOperationEndTime).Count();
        }

        protected virtual IQueryable<StoreForm> ApplyFilter(
            IQueryable<StoreForm> query,
            string? filterText,
            string? batch,
            Guid? requestFormId,
            StoreFormType[]? formType,
            Guid? operatorId,
            DateTime? operationTimeMin,
            DateTime? operationTimeMax,
            Guid? roomId,
            Guid? organizationUnitId,
            bool? isReturned,
            bool? isNeedReturn,
            bool? isReturnedMaterial,
            Guid? creatorId,
            string? assetCode,
            Guid? deviceId,
            bool isInvalid)
        {
            // Given arguments narrow the query, and the validity check always applies. An empty
            // formType array means every type. roomId and assetCode match a form when any one of
            // its lines matches. Text matches are ordinal substrings of title, batch, operator
            // name, organisation unit display or remark. Time bounds are inclusive.
            return query
                .WhereIf(!string.IsNullOrWhiteSpace(filterText), e =>
                    (e.Title != null && e.Title.Contains(filterText!)) ||
                    (e.Batch != null && e.Batch.Contains(filterText!)) ||
                    (e.OperatorName != null && e.OperatorName.Contains(filterText!)) ||
                    (e.OrganizationUnitDisplay != null && e.OrganizationUnitDisplay.Contains(filterText!)) ||
                    (e.Remark != null && e.Remark.Contains(filterText!)))
                .WhereIf(!string.IsNullOrWhiteSpace(batch), e => e.Batch != null && e.Batch.Contains(batch!))
                .WhereIf(requestFormId.HasValue, e => e.RequestFormId == requestFormId)
                .WhereIf(formType != null && formType.Length > 0, e => formType!.Contains(e.FormType))
                .WhereIf(operatorId.HasValue, e => e.OperatorId == operatorId)
                .WhereIf(operationTimeMin.HasValue, e => e.OperationTime >= operationTimeMin)
                .WhereIf(operationTimeMax.HasValue, e => e.OperationTime <= operationTimeMax)
                .WhereIf(roomId.HasValue, e => e.Items.Any(i => i.RoomId == roomId))
                .WhereIf(organizationUnitId.HasValue, e => e.OrganizationUnitId == organizationUnitId)
                .WhereIf(isReturned.HasValue, e => e.IsReturned == isReturned)
                .WhereIf(isNeedReturn.HasValue, e => e.IsNeedReturned == isNeedReturn)
                .WhereIf(isReturnedMaterial.HasValue, e => e.IsReturnedMaterial == isReturnedMaterial)
                .WhereIf(creatorId.HasValue, e => e.CreatorId == creatorId)
                .WhereIf(!string.IsNullOrWhiteSpace(assetCode), e => e.Items.Any(i => i.GetAssetCodes().Contains(assetCode!)))
                .WhereIf(deviceId.HasValue, e => e.DeviceId == deviceId)
                .Where(e => e.IsInvalid == isInvalid);
        }

        protected virtual IQueryable<StoreForm> ApplyProductFilter(
            IQueryable<StoreForm> query,
            Guid? productId,
            DateTime? begin,
            DateTime? end,
            Guid? roomId,
            bool containsInvalid)
        {
            // Invalid forms are dropped unless containsInvalid is set. Product and room must match
            // on the same line: a form with product P only in room A does not match P together
            // with room B.
            return query
                .WhereIf(!containsInvalid, e => !e.IsInvalid)
                .WhereIf(begin.HasValue, e => e.OperationTime >= begin)
                .WhereIf(end.HasValue, e => e.OperationTime <= end)
                .WhereIf(productId.HasValue || roomId.HasValue, e => e.Items.Any(i =>
                    (!productId.HasValue || i.ProductId == productId) && (!roomId.HasValue || i.RoomId == roomId)));
        }

        /// <summary>Each line of the valid forms as a pair with its form.</summary>
        protected virtual IQueryable<StoreFormWithItemModel> ApplyItemFilter(
            IQueryable<StoreForm> query,
            Guid? productId,
            Guid? roomId,
            Guid? roomAreaId,
            DateTime? begin,
            DateTime? end)
        {
            // Forms are filtered by validity and time before flattening. Product, room and area
            // are then checked per line, so a form can add some of its lines and not others.
            return query
                .Where(e => !e.IsInvalid)
                .WhereIf(begin.HasValue, e => e.OperationTime >= begin)
                .WhereIf(end.HasValue, e => e.OperationTime <= end)
                .SelectMany(e => e.Items, (e, i) => new StoreFormWithItemModel { StoreForm = e, StoreFormItem = i })
                .WhereIf(productId.HasValue, m => m.StoreFormItem.ProductId == productId)
                .WhereIf(roomId.HasValue, m => m.StoreFormItem.RoomId == roomId)
                .WhereIf(roomAreaId.HasValue, m => m.StoreFormItem.ShelfId == roomAreaId);
        }

        /// <summary>Fills each line's product, SKU, room and room area.</summary>
        protected virtual void FillDetails(IEnumerable<StoreFormItem> items)
        {
            // Lookups cover whole collections and are built once per call; ToDictionary throws on
            // a duplicated Id. An id with no match leaves its navigation null, and ShelfId
            // resolves to a StoreRoomArea.
            var products = Query<Product>().ToDictionary(e => e.Id);
            var skus = Query<ProductSku>().ToDictionary(e => e.Id);
            var rooms = Query<StoreRoom>().ToDictionary(e => e.Id);
            var areas = Query<StoreRoomArea>().ToDictionary(e => e.Id);
            foreach (var item in items)
            {
                item.Product = products.GetValueOrDefault(item.ProductId);
                item.ProductSku = item.ProductSkuId.HasValue ? skus.GetValueOrDefault(item.ProductSkuId.Value) : null;
                item.Room = rooms.GetValueOrDefault(item.RoomId);
                item.RoomArea = item.ShelfId.HasValue ? areas.GetValueOrDefault(item.ShelfId.Value) : null;
            }
        }
    }
}
