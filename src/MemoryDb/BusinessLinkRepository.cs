/*
 * Serves business links from the in-memory store, looked up by entity id and business id.
 * FindAsync needs both ids to match exactly, while the list and count share ApplyFilter, so a page
 * and its total always agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.BusinessLinking;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.MemoryDb;

namespace Jalrinix.SparePartManagement.MemoryDb
{
    public class BusinessLinkRepository : MemoryDbRepository<BusinessLink, Guid>, IBusinessLinkRepository, ITransientDependency
    {
        public virtual async Task<BusinessLink> FindAsync(
            string entityId,
            string businessId,
            CancellationToken cancellationToken = default)
        {
            // Plain equality, unlike ApplyFilter: a null id here matches only links whose id is
            // null, and the first match in store order wins when several exist.
            return (await GetQueryableAsync()).FirstOrDefault(e => e.EntityId == entityId && e.BusinessId == businessId);
        }

        public virtual async Task<int> GetCountAsync(
            string entityId,
            string businessId,
            CancellationToken cancellationToken = default)
        {
            return ApplyFilter(await GetQueryableAsync(), entityId, businessId).Count();
        }

        public virtual async Task<List<BusinessLink>> GetListAsync(
            string entityId,
            string businessId,
            string sorting = null,
            int skipCount = 0,
            int maxResultCount = int.MaxValue,
            CancellationToken cancellationToken = default)
        {
            var query = ApplyFilter(await GetQueryableAsync(), entityId, businessId);
            // With no sorting given, links come oldest first by CreationTime; any other text is a
            // Dynamic LINQ ordering such as "CreationTime desc".
            return query.OrderBy(string.IsNullOrWhiteSpace(sorting) ? nameof(BusinessLink.CreationTime) : sorting)
                .PageBy(skipCount, maxResultCount)
                .ToList();
        }

        protected virtual IQueryable<BusinessLink> ApplyFilter(
            IQueryable<BusinessLink> query,
            string entityId,
            string businessId)
        {
            // A null, empty or whitespace id drops that condition, so passing neither id returns
            // every link.
            return query
                .WhereIf(!string.IsNullOrWhiteSpace(entityId), e => e.EntityId == entityId)
                .WhereIf(!string.IsNullOrWhiteSpace(businessId), e => e.BusinessId == businessId);
        }
    }
}
