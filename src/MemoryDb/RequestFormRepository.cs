/*
 * Lists and counts request forms from the in-memory store, using one shared filter over the form
 * fields and the forms' lines. GetListAsync filters, sorts, pages and then, when asked, resolves
 * each line's product, rooms and destination area. GetCountAsync applies the same filter without
 * sorting or paging, so it gives the total behind a page. GetCountByCreationTimeAsync is a
 * separate count based only on creation time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.Products;
using Jalrinix.SparePartManagement.RequestForms;
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Jalrinix.SparePartManagement.StoreRooms;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.MemoryDb;

namespace Jalrinix.SparePartManagement.MemoryDb
{
    /// <summary>
    /// Every filter argument is optional, and a null or blank value adds no condition.
    /// </summary>
    public class RequestFormRepository : MemoryDbRepository<RequestForm, Guid>, IRequestFormRepository, ITransientDependency
    {
        /// <summary>
        /// Sorts newest RequestDate first, and CreationTime, also newest first, breaks ties between
        /// forms with the same request date.
        /// </summary>
        private const string DefaultSorting = nameof(RequestForm.RequestDate) + " desc, " + nameof(RequestForm.CreationTime) + " desc";

        public virtual async Task<int> GetCountByCreationTimeAsync(DateTime time, CancellationToken cancellationToken = default)
        {
            // The bound is inclusive, so a form created exactly at time is counted.
            return (await GetQueryableAsync()).Count(e => e.CreationTime >= time);
        }

        public virtual async Task<List<RequestForm>> GetListAsync(
            string? filterText = null,
            string? title = null,
            Guid? roomId = null,
            Guid? requestUserId = null,
            DateTime? requestDateMin = null,
            DateTime? requestDateMax = null,
            string? requestUserName = null,
            RequestFormState? state = null,
            Guid? toRoomId = null,
            RequestFormType? formType = null,
            string? code = null,
            Guid? requestOrganizationUnitId = null,
            string? requestOrganizationUnitName = null,
            string? userPlace = null,
            string? cancelRemark = null,
            string? dockNo = null,
            DateTime? planUseTimeMin = null,
            DateTime? planUseTimeMax = null,
            string? remark = null,
            Guid[] ids = null,
            Guid? userId = null,
            RequestFormBusinessType? businessType = null,
            string? businessKey = null,
            string? sorting = null,
            int maxResultCount = int.MaxValue,
            int skipCount = 0,
            bool includeDetails = false,
            CancellationToken cancellationToken = default)
        {
            // Arguments go to ApplyFilter by position, and many neighbours share a type (several
            // strings, two DateTime pairs). Swapping two of them still compiles but filters the
            // wrong field, so keep this order the same as the parameter list.
            var forms = ApplyFilter(await GetQueryableAsync(), filterText, title, roomId, requestUserId, requestDateMin,
                    requestDateMax, requestUserName, state, toRoomId, formType, code, requestOrganizationUnitId,
                    requestOrganizationUnitName, userPlace, cancelRemark, dockNo, planUseTimeMin, planUseTimeMax, remark,
                    ids, userId, businessType, businessKey)
                .OrderBy(string.IsNullOrWhiteSpace(sorting) ? DefaultSorting : sorting)
                .PageBy(skipCount, maxResultCount)
                .ToList();
            // Only the lines of forms on the returned page are filled, but the lookups below are
            // built from every product, room and room area.
            if (includeDetails)
            {
                // Lookups are keyed by Id. A line whose id has no entry gets null.
                var products = Query<Product>().ToDictionary(e => e.Id);
                var rooms = Query<StoreRoom>().ToDictionary(e => e.Id);
                var areas = Query<StoreRoomArea>().ToDictionary(e => e.Id);
                // Flattens the lines of all returned forms, so each line is visited once whatever
                // form it belongs to.
                foreach (var item in forms.SelectMany(e => e.Items))
                {
                    item.Product = products.GetValueOrDefault(item.ProductId);
                    // Source and destination rooms are both resolved from the same room lookup. An
                    // unset RoomId or ToRoomId gives null, and so does an unset ToShelfId for the
                    // area.
                    item.Room = item.RoomId.HasValue ? rooms.GetValueOrDefault(item.RoomId.Value) : null;
                    item.ToRoom = item.ToRoomId.HasValue ? rooms.GetValueOrDefault(item.ToRoomId.Value) : null;
                    item.ToRoomArea = item.ToShelfId.HasValue ? areas.GetValueOrDefault(item.ToShelfId.Value) : null;
                }
            }

            return forms;
        }

        public virtual async Task<long> GetCountAsync(
            string? filterText = null,
            string? title = null,
            Guid? roomId = null,
            Guid? requestUserId = null,
            DateTime? requestDateMin = null,
            DateTime? requestDateMax = null,
            string? requestUserName = null,
            RequestFormState? state = null,
            Guid? toRoomId = null,
            RequestFormType? formType = null,
            string? code = null,
            Guid? requestOrganizationUnitId = null,
            string? requestOrganizationUnitName = null,
            string? userPlace = null,
            string? cancelRemark = null,
            string? dockNo = null,
            DateTime? planUseTimeMin = null,
            DateTime? planUseTimeMax = null,
            string? remark = null,
            Guid[] ids = null,
            Guid? userId = null,
            RequestFormBusinessType? businessType = null,
            string? businessKey = null,
            CancellationToken cancellationToken = default)
        {
            // Must pass the same arguments in the same order as GetListAsync so the count and the
            // listed pages agree.
            return ApplyFilter(await GetQueryableAsync(), filterText, title, roomId, requestUserId, requestDateMin,
                requestDateMax, requestUserName, state, toRoomId, formType, code, requestOrganizationUnitId,
                requestOrganizationUnitName, userPlace, cancelRemark, dockNo, planUseTimeMin, planUseTimeMax, remark,
                ids, userId, businessType, businessKey).LongCount();
        }

        /// <summary>
        /// roomId matches the form's room or a line's source room, toRoomId a line's destination
        /// room; userId matches the requester or the creator.
        /// </summary>
        protected virtual IQueryable<RequestForm> ApplyFilter(
            IQueryable<RequestForm> query,
            string? filterText,
            string? title,
            Guid? roomId,
            Guid? requestUserId,
            DateTime? requestDateMin,
            DateTime? requestDateMax,
            string? requestUserName,
            RequestFormState? state,
            Guid? toRoomId,
            RequestFormType? formType,
            string? code,
            Guid? requestOrganizationUnitId,
            string? requestOrganizationUnitName,
            string? userPlace,
            string? cancelRemark,
            string? dockNo,
            DateTime? planUseTimeMin,
            DateTime? planUseTimeMax,
            string? remark,
            Guid[]? ids,
            Guid? userId,
            RequestFormBusinessType? businessType,
            string? businessKey)
        {
            // All conditions are ANDed. The text filters use string.Contains, which is ordinal and
            // case-sensitive, and skip null fields, so "abc" does not match "ABC". filterText
            // matches when any one of its nine fields contains it. Date bounds are inclusive. A
            // form matches roomId R when its own RoomId is R or when at least one line's RoomId is
            // R. An empty ids array, unlike null, matches no form. businessKey is compared for
            // exact equality, not as a substring.
            return query
                .WhereIf(!string.IsNullOrWhiteSpace(filterText), e =>
                    (e.Title != null && e.Title.Contains(filterText!)) ||
                    (e.Code != null && e.Code.Contains(filterText!)) ||
                    (e.Batch != null && e.Batch.Contains(filterText!)) ||
                    (e.RequestUserName != null && e.RequestUserName.Contains(filterText!)) ||
                    (e.RequestOrganizationUnitName != null && e.RequestOrganizationUnitName.Contains(filterText!)) ||
                    (e.UserPlace != null && e.UserPlace.Contains(filterText!)) ||
                    (e.DockNo != null && e.DockNo.Contains(filterText!)) ||
                    (e.Remark != null && e.Remark.Contains(filterText!)) ||
                    (e.BusinessName != null && e.BusinessName.Contains(filterText!)))
                .WhereIf(!string.IsNullOrWhiteSpace(title), e => e.Title != null && e.Title.Contains(title!))
                .WhereIf(roomId.HasValue, e => e.RoomId == roomId || e.Items.Any(i => i.RoomId == roomId))
                .WhereIf(requestUserId.HasValue, e => e.RequestUserId == requestUserId)
                .WhereIf(requestDateMin.HasValue, e => e.RequestDate >= requestDateMin)
                .WhereIf(requestDateMax.HasValue, e => e.RequestDate <= requestDateMax)
                .WhereIf(!string.IsNullOrWhiteSpace(requestUserName), e => e.RequestUserName != null && e.RequestUserName.Contains(requestUserName!))
                .WhereIf(state.HasValue, e => e.State == state)
                .WhereIf(toRoomId.HasValue, e => e.Items.Any(i => i.ToRoomId == toRoomId))
                .WhereIf(formType.HasValue, e => e.FormType == formType)
                .WhereIf(!string.IsNullOrWhiteSpace(code), e => e.Code != null && e.Code.Contains(code!))
                .WhereIf(requestOrganizationUnitId.HasValue, e => e.RequestOrganizationUnitId == requestOrganizationUnitId)
                .WhereIf(!string.IsNullOrWhiteSpace(requestOrganizationUnitName), e => e.RequestOrganizationUnitName != null && e.RequestOrganizationUnitName.Contains(requestOrganizationUnitName!))
                .WhereIf(!string.IsNullOrWhiteSpace(userPlace), e => e.UserPlace != null && e.UserPlace.Contains(userPlace!))
                .WhereIf(!string.IsNullOrWhiteSpace(cancelRemark), e => e.CancelRemark != null && e.CancelRemark.Contains(cancelRemark!))
                .WhereIf(!string.IsNullOrWhiteSpace(dockNo), e => e.DockNo != null && e.DockNo.Contains(dockNo!))
                .WhereIf(planUseTimeMin.HasValue, e => e.PlanUseTime >= planUseTimeMin)
                .WhereIf(planUseTimeMax.HasValue, e => e.PlanUseTime <= planUseTimeMax)
                .WhereIf(!string.IsNullOrWhiteSpace(remark), e => e.Remark != null && e.Remark.Contains(remark!))
                .WhereIf(ids != null, e => ids!.Contains(e.Id))
                .WhereIf(userId.HasValue, e => e.RequestUserId == userId || e.CreatorId == userId)
                .WhereIf(businessType.HasValue, e => e.BusinessType == businessType)
                .WhereIf(!string.IsNullOrWhiteSpace(businessKey), e => e.BusinessKey == businessKey);
        }
    }
}
