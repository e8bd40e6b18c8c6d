/*
 * Filters, sorts, pages and counts store rooms held by ABP's in-memory repository. The LINQ below
 * therefore runs as ordinary LINQ to objects, and Contains compares text ordinally and
 * case-sensitively. GetListAsync and GetCountAsync share ApplyFilter, which keeps the total in
 * step with what the pages contain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.StoreRooms;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.MemoryDb;

namespace Jalrinix.SparePartManagement.MemoryDb
{
    public class StoreRoomRepository : MemoryDbRepository<StoreRoom, Guid>, IStoreRoomRepository, ITransientDependency
    {
        public virtual async Task<List<StoreRoom>> GetListAsync(
            string? filterText = null,
            string? name = null,
            string? code = null,
            string? position = null,
            string? maxLimit = null,
            bool? isEnabled = null,
            Guid? organizationUnitId = null,
            string? description = null,
            string sorting = null,
            int maxResultCount = int.MaxValue,
            int skipCount = 0,
            CancellationToken cancellationToken = default)
        {
            var query = ApplyFilter(await GetQueryableAsync(), filterText, name, code, position, maxLimit, isEnabled, organizationUnitId, description);
            // The default order is Code then Id, so rooms sharing a code still come in a fixed
            // order and consecutive pages neither overlap nor skip rows. A custom string such as
            // "Name desc" replaces both keys.
            return query.OrderBy(string.IsNullOrWhiteSpace(sorting) ? $"{nameof(StoreRoom.Code)}, {nameof(StoreRoom.Id)}" : sorting)
                .PageBy(skipCount, maxResultCount)
                .ToList();
        }

        public virtual async Task<long> GetCountAsync(
            string? filterText = null,
            string? name = null,
            string? code = null,
            string? position = null,
            string? maxLimit = null,
            bool? isEnabled = null,
            Guid? organizationUnitId = null,
            string? description = null,
            CancellationToken cancellationToken = default)
        {
            return ApplyFilter(await GetQueryableAsync(), filterText, name, code, position, maxLimit, isEnabled, organizationUnitId, description).LongCount();
        }

        protected virtual IQueryable<StoreRoom> ApplyFilter(
            IQueryable<StoreRoom> query,
            string? filterText,
            string? name,
            string? code,
            string? position,
            string? maxLimit,
            bool? isEnabled,
            Guid? organizationUnitId,
            string? description)
        {
            // filterText keeps a room if any of Name, Code, Position, MaxLimit or Description
            // contains it; e.g. "A2" keeps a room coded "A2-01" even when its name lacks it. The
            // per-field filters that follow are ANDed on top, and each one is skipped for null or
            // whitespace input.
            return query
                .WhereIf(!string.IsNullOrWhiteSpace(filterText), e =>
                    (e.Name != null && e.Name.Contains(filterText!)) ||
                    (e.Code != null && e.Code.Contains(filterText!)) ||
                    (e.Position != null && e.Position.Contains(filterText!)) ||
                    (e.MaxLimit != null && e.MaxLimit.Contains(filterText!)) ||
                    (e.Description != null && e.Description.Contains(filterText!)))
                .WhereIf(!string.IsNullOrWhiteSpace(name), e => e.Name != null && e.Name.Contains(name!))
                .WhereIf(!string.IsNullOrWhiteSpace(code), e => e.Code != null && e.Code.Contains(code!))
                .WhereIf(!string.IsNullOrWhiteSpace(position), e => e.Position != null && e.Position.Contains(position!))
                .WhereIf(!string.IsNullOrWhiteSpace(maxLimit), e => e.MaxLimit != null && e.MaxLimit.Contains(maxLimit!))
                .WhereIf(isEnabled.HasValue, e => e.IsEnabled == isEnabled!.Value)
                .WhereIf(organizationUnitId.HasValue, e => e.OrganizationUnitId == organizationUnitId)
                .WhereIf(!string.IsNullOrWhiteSpace(description), e => e.Description != null && e.Description.Contains(description!));
        }
    }
}
