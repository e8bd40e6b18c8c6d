/*
 * Lists and counts tags from ABP's in-memory repository. Filtering covers name text and an
 * inclusive usage-count range, through one ApplyFilter shared by both queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.Tags;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.MemoryDb;

namespace Jalrinix.SparePartManagement.MemoryDb
{
    public class TagRepository : MemoryDbRepository<Tag, Guid>, ITagRepository, ITransientDependency
    {
        public virtual async Task<List<Tag>> GetListAsync(
            string? filterText = null,
            string? name = null,
            int? usageCountMin = null,
            int? usageCountMax = null,
            string sorting = null,
            int maxResultCount = int.MaxValue,
            int skipCount = 0,
            CancellationToken cancellationToken = default)
        {
            var query = ApplyFilter(await GetQueryableAsync(), filterText, name, usageCountMin, usageCountMax);
            // Defaults to ordering by Name. Any other string is parsed by
            // System.Linq.Dynamic.Core; e.g. "UsageCount desc" lists the most-used tags first.
            return query.OrderBy(string.IsNullOrWhiteSpace(sorting) ? nameof(Tag.Name) : sorting)
                .PageBy(skipCount, maxResultCount)
                .ToList();
        }

        public virtual async Task<long> GetCountAsync(
            string? filterText = null,
            string? name = null,
            int? usageCountMin = null,
            int? usageCountMax = null,
            CancellationToken cancellationToken = default)
        {
            return ApplyFilter(await GetQueryableAsync(), filterText, name, usageCountMin, usageCountMax).LongCount();
        }

        protected virtual IQueryable<Tag> ApplyFilter(
            IQueryable<Tag> query,
            string? filterText,
            string? name,
            int? usageCountMin,
            int? usageCountMax)
        {
            // filterText and name both test only Name, so giving both requires the name to contain
            // both strings. The usage bounds are inclusive: min 2 with max 5 keeps counts 2
            // through 5, and min 6 with max 5 keeps nothing.
            return query
                .WhereIf(!string.IsNullOrWhiteSpace(filterText), e => e.Name != null && e.Name.Contains(filterText!))
                .WhereIf(!string.IsNullOrWhiteSpace(name), e => e.Name != null && e.Name.Contains(name!))
                .WhereIf(usageCountMin.HasValue, e => e.UsageCount >= usageCountMin!.Value)
                .WhereIf(usageCountMax.HasValue, e => e.UsageCount <= usageCountMax!.Value);
        }
    }
}
