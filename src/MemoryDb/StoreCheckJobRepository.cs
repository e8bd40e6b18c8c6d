/*
 * Answers StoreCheckJob queries from the in-memory store. GetListAsync and GetCountAsync share
 * ApplyFilter, so for the same arguments a page and its total agree. The list is sorted by a
 * Dynamic LINQ string, paged, and optionally given its Plan and Room from Id lookups. Expiry is
 * judged by StoreCheckJobExpiredSpecification at the time of the call, so the same filter can
 * return different jobs later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.StoreCheckJobs;
using Jalrinix.SparePartManagement.StoreChecks;
using Jalrinix.SparePartManagement.StoreRooms;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.MemoryDb;

namespace Jalrinix.SparePartManagement.MemoryDb
{
    public class StoreCheckJobRepository : MemoryDbRepository<StoreCheckJob, Guid>, IStoreCheckJobRepository, ITransientDependency
    {
        /// <summary>
        /// Puts the latest begin date first; creation time, also newest first, breaks ties.
        /// </summary>
        private const string DefaultSorting = nameof(StoreCheckJob.DateBegin) + " desc, " + nameof(StoreCheckJob.CreationTime) + " desc";

        public virtual async Task<List<StoreCheckJob>> GetListAsync(
            string? filterText = null,
            Guid? planId = null,
            Guid? roomId = null,
            DateTime? dateBeginMin = null,
            DateTime? dateBeginMax = null,
            DateTime? dateEndMin = null,
            DateTime? dateEndMax = null,
            StoreCheckJobStatus? status = null,
            bool? expired = null,
            string? sorting = null,
            int maxResultCount = int.MaxValue,
            int skipCount = 0,
            bool includeDetails = false, CancellationToken cancellationToken = default)
        {
            // A blank sorting uses DefaultSorting. Paging happens before details are filled, so
            // only the page's jobs are touched.
            var jobs = ApplyFilter(await GetQueryableAsync(), filterText, planId, roomId, dateBeginMin, dateBeginMax,
                    dateEndMin, dateEndMax, status, expired)
                .OrderBy(string.IsNullOrWhiteSpace(sorting) ? DefaultSorting : sorting)
                .PageBy(skipCount, maxResultCount)
                .ToList();
            if (includeDetails)
            {
                // Lookups are built once per call; ToDictionary throws if two plans or two rooms
                // share an Id.
                var plans = Query<StoreCheckPlan>().ToDictionary(e => e.Id);
                var rooms = Query<StoreRoom>().ToDictionary(e => e.Id);
                foreach (var job in jobs)
                {
                    // PlanId and RoomId are required here; an id with no match leaves the
                    // navigation null.
                    job.Plan = plans.GetValueOrDefault(job.PlanId);
                    job.Room = rooms.GetValueOrDefault(job.RoomId);
                }
            }

            return jobs;
        }

        public virtual async Task<long> GetCountAsync(
            string? filterText = null,
            Guid? planId = null,
            Guid? roomId = null,
            DateTime? dateBeginMin = null,
            DateTime? dateBeginMax = null,
            DateTime? dateEndMin = null,
            DateTime? dateEndMax = null,
            StoreCheckJobStatus? status = null,
            bool? expired = null,
            CancellationToken cancellationToken = default)
        {
            // Counts with the same filter, expiry check included, without sorting or paging.
            return ApplyFilter(await GetQueryableAsync(), filterText, planId, roomId, dateBeginMin, dateBeginMax,
                dateEndMin, dateEndMax, status, expired).LongCount();
        }

        /// <summary>expired is StoreCheckJobExpiredSpecification at the clock's now, or its negation.</summary>
        protected virtual IQueryable<StoreCheckJob> ApplyFilter(
            IQueryable<StoreCheckJob> query,
            string? filterText,
            Guid? planId,
            Guid? roomId,
            DateTime? dateBeginMin,
            DateTime? dateBeginMax,
            DateTime? dateEndMin,
            DateTime? dateEndMax,
            StoreCheckJobStatus? status,
            bool? expired)
        {
            // Each optional argument narrows the query only when given. Date bounds are inclusive
            // at both ends, and text matches are ordinal substrings of title or cancel remark.
            query = query
                .WhereIf(!string.IsNullOrWhiteSpace(filterText), e =>
                    (e.Title != null && e.Title.Contains(filterText!)) ||
                    (e.CancelRemark != null && e.CancelRemark.Contains(filterText!)))
                .WhereIf(planId.HasValue, e => e.PlanId == planId)
                .WhereIf(roomId.HasValue, e => e.RoomId == roomId)
                .WhereIf(dateBeginMin.HasValue, e => e.DateBegin >= dateBeginMin)
                .WhereIf(dateBeginMax.HasValue, e => e.DateBegin <= dateBeginMax)
                .WhereIf(dateEndMin.HasValue, e => e.DateEnd >= dateEndMin)
                .WhereIf(dateEndMax.HasValue, e => e.DateEnd <= dateEndMax)
                .WhereIf(status.HasValue, e => e.Status == status);
            // A null expired means the expiry state is not filtered at all.
            if (!expired.HasValue)
            {
                return query;
            }

            // Clock.Now is read once, so every job in this query is compared against the same
            // instant.
            var isExpired = new StoreCheckJobExpiredSpecification(Clock.Now).ToExpression();
            // The negated lambda reuses the original parameters because its body refers to them; a
            // new parameter would leave the body unbound.
            return query.Where(expired.Value
                ? isExpired
                : Expression.Lambda<Func<StoreCheckJob, bool>>(Expression.Not(isExpired.Body), isExpired.Parameters));
        }
    }
}
