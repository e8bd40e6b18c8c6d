/*
 * Answers StoreCheckPlan queries from the in-memory store, with list and count sharing
 * ApplyFilter. IncludeDetails sets each plan item's Room from a room lookup. GetListAsync calls it
 * on request after paging, and the single-entity override routes the base repository's detail
 * loading through the same list version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.StoreChecks;
using Jalrinix.SparePartManagement.StoreRooms;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.MemoryDb;

namespace Jalrinix.SparePartManagement.MemoryDb
{
    public class StoreCheckPlanRepository : MemoryDbRepository<StoreCheckPlan, Guid>, IStoreCheckPlanRepository, ITransientDependency
    {
        /// <summary>
        /// Puts the latest begin date first, then the newest creation time.
        /// </summary>
        private const string DefaultSorting = nameof(StoreCheckPlan.DateBegin) + " desc, " + nameof(StoreCheckPlan.CreationTime) + " desc";

        public virtual async Task<List<StoreCheckPlan>> GetListAsync(
            string? filterText = null,
            DateTime? dateBeginMin = null,
            DateTime? dateBeginMax = null,
            StoreCheckPlanType? planType = null,
            StoreCheckPlanStatus? status = null,
            string? sorting = null,
            int maxResultCount = int.MaxValue,
            int skipCount = 0,
            bool includeDetails = false, CancellationToken cancellationToken = default)
        {
            // A blank sorting uses DefaultSorting; the defaults of skip 0 and int.MaxValue return
            // every match.
            var plans = ApplyFilter(await GetQueryableAsync(), filterText, dateBeginMin, dateBeginMax, planType, status)
                .OrderBy(string.IsNullOrWhiteSpace(sorting) ? DefaultSorting : sorting)
                .PageBy(skipCount, maxResultCount)
                .ToList();
            return includeDetails ? IncludeDetails(plans) : plans;
        }

        /// <summary>
        /// Wraps the plan in a one-item list and returns that same plan object, now with rooms
        /// filled.
        /// </summary>
        protected override StoreCheckPlan IncludeDetails(StoreCheckPlan plan) => IncludeDetails(new List<StoreCheckPlan> { plan })[0];

        /// <summary>
        /// Fills each plan item's Room the way loading the navigation would.
        /// </summary>
        protected virtual List<StoreCheckPlan> IncludeDetails(List<StoreCheckPlan> plans)
        {
            // ToDictionary throws on a duplicated room Id. A RoomId with no match leaves Room
            // null.
            var rooms = Query<StoreRoom>().ToDictionary(e => e.Id);
            // Flattens the items of all plans so a single loop covers them; plans without items
            // add nothing.
            foreach (var item in plans.SelectMany(e => e.Items))
            {
                item.Room = rooms.GetValueOrDefault(item.RoomId);
            }

            return plans;
        }

        public virtual async Task<long> GetCountAsync(
            string? filterText = null,
            DateTime? dateBeginMin = null,
            DateTime? dateBeginMax = null,
            StoreCheckPlanType? planType = null,
            StoreCheckPlanStatus? status = null,
            CancellationToken cancellationToken = default)
        {
            // Counts with the same filter as the list, without sorting or paging.
            return ApplyFilter(await GetQueryableAsync(), filterText, dateBeginMin, dateBeginMax, planType, status).LongCount();
        }

        protected virtual IQueryable<StoreCheckPlan> ApplyFilter(
            IQueryable<StoreCheckPlan> query,
            string? filterText,
            DateTime? dateBeginMin,
            DateTime? dateBeginMax,
            StoreCheckPlanType? planType,
            StoreCheckPlanStatus? status)
        {
            // Only given arguments narrow the query. Text is an ordinal substring match on name,
            // description or schedule display, and begin-date bounds are inclusive.
            return query
                .WhereIf(!string.IsNullOrWhiteSpace(filterText), e =>
                    (e.Name != null && e.Name.Contains(filterText!)) ||
                    (e.Description != null && e.Description.Contains(filterText!)) ||
                    (e.ScheduleDisplay != null && e.ScheduleDisplay.Contains(filterText!)))
                .WhereIf(dateBeginMin.HasValue, e => e.DateBegin >= dateBeginMin)
                .WhereIf(dateBeginMax.HasValue, e => e.DateBegin <= dateBeginMax)
                .WhereIf(planType.HasValue, e => e.PlanType == planType)
                .WhereIf(status.HasValue, e => e.Status == status);
        }
    }
}
