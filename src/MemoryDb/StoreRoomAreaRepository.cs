/*
 * Answers store-room area queries on top of TreeRepository's queryable: one area by area code, all
 * areas of a room, and a filtered, sorted, paged list with a matching count. GetListAsync and
 * GetCountAsync send the same arguments through ApplyFilter, so the count always covers exactly
 * the rows the list pages over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Jalrinix.Abp.Trees;
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Volo.Abp.DependencyInjection;

namespace Jalrinix.SparePartManagement.MemoryDb
{
    public class StoreRoomAreaRepository : TreeRepository<StoreRoomArea>, IStoreRoomAreaRepository, ITransientDependency
    {
        /// <summary>
        /// Returns the first area whose AreaCode equals the argument, or null when none does. When
        /// codes repeat, the queryable's order decides which one is returned.
        /// </summary>
        public virtual async Task<StoreRoomArea?> FindByAreaCodeAsync(string areaCode)
        {
            return (await GetQueryableAsync()).FirstOrDefault(e => e.AreaCode == areaCode);
        }

        public virtual async Task<List<StoreRoomArea>> GetListByRoomIdAsync(Guid roomId)
        {
            // Sorted by Code, which is a different member from AreaCode.
            return (await GetQueryableAsync()).Where(e => e.RoomId == roomId).OrderBy(e => e.Code).ToList();
        }

        public virtual async Task<List<StoreRoomArea>> GetListAsync(
            string? filterText = null,
            Guid? roomId = null,
            string? areaName = null,
            string? spell = null,
            Guid? parentId = null,
            List<Guid>? categoryIds = null,
            string? sorting = null,
            int maxResultCount = int.MaxValue,
            int skipCount = 0,
            CancellationToken cancellationToken = default)
        {
            var query = ApplyFilter(await GetQueryableAsync(), filterText, roomId, areaName, spell, parentId, categoryIds);
            // Blank sorting falls back to Code. Any other text is parsed by
            // System.Linq.Dynamic.Core, e.g. "AreaName desc", and a member name it cannot resolve
            // makes it throw. PageBy then skips skipCount rows and takes maxResultCount, so the
            // defaults 0 and int.MaxValue return every match.
            return query.OrderBy(string.IsNullOrWhiteSpace(sorting) ? nameof(StoreRoomArea.Code) : sorting)
                .PageBy(skipCount, maxResultCount)
                .ToList();
        }

        public virtual async Task<long> GetCountAsync(
            string? filterText = null,
            Guid? roomId = null,
            string? areaName = null,
            string? spell = null,
            Guid? parentId = null,
            List<Guid>? categoryIds = null,
            CancellationToken cancellationToken = default)
        {
            return ApplyFilter(await GetQueryableAsync(), filterText, roomId, areaName, spell, parentId, categoryIds).LongCount();
        }

        /// <summary>categoryIds keeps the areas that list any of the given categories.</summary>
        protected virtual IQueryable<StoreRoomArea> ApplyFilter(
            IQueryable<StoreRoomArea> query,
            string? filterText,
            Guid? roomId,
            string? areaName,
            string? spell,
            Guid? parentId,
            List<Guid>? categoryIds)
        {
            // Each WhereIf adds its predicate only when its condition holds, so blank text and
            // null ids leave the query unfiltered. The null checks keep empty fields from reaching
            // Contains. An empty categoryIds list is not null, so it still filters, and then no
            // area passes.
            return query
                .WhereIf(!string.IsNullOrWhiteSpace(filterText), e =>
                    (e.AreaName != null && e.AreaName.Contains(filterText!)) ||
                    (e.FullName != null && e.FullName.Contains(filterText!)) ||
                    (e.AreaCode != null && e.AreaCode.Contains(filterText!)) ||
                    (e.Spell != null && e.Spell.Contains(filterText!)))
                .WhereIf(roomId.HasValue, e => e.RoomId == roomId)
                .WhereIf(!string.IsNullOrWhiteSpace(areaName), e => e.AreaName != null && e.AreaName.Contains(areaName!))
                .WhereIf(!string.IsNullOrWhiteSpace(spell), e => e.Spell != null && e.Spell.Contains(spell!))
                .WhereIf(parentId.HasValue, e => e.ParentId == parentId)
                .WhereIf(categoryIds != null, e => e.ProductCategories.Any(c => categoryIds!.Contains(c.ProductCategoryId)));
        }
    }
}
