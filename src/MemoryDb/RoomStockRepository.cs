/*
 * Reads room stock rows, where the ids a row leaves unset decide whether it holds a room, area,
 * product or area-and-product total. The Find methods all go through FindScopeAsync, which
 * compares the unset ids as null. That comparison makes each method return only a row of its own
 * scope. GetListAsync instead treats a missing argument as no condition, so it returns rows of
 * every scope within a room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.RoomStocks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.MemoryDb;

namespace Jalrinix.SparePartManagement.MemoryDb
{
    /// <summary>
    /// A row's scope is given by which of RoomAreaId and ProductId are set: neither is the room
    /// total, one of them the room's area or product total, both the area's product total.
    /// </summary>
    public class RoomStockRepository : MemoryDbRepository<RoomStock, Guid>, IRoomStockRepository, ITransientDependency
    {
        /// <summary>The sum of the room-scope rows, one per room.</summary>
        public virtual async Task<decimal> GetStockForAllRoomAsync(CancellationToken cancellationToken = default)
        {
            // A row with only one of the two ids set is left out, so area and product totals are
            // not counted twice on top of the room totals. No rows gives 0.
            return (await GetQueryableAsync()).Where(e => e.RoomAreaId == null && e.ProductId == null).Sum(e => e.TotalQuantity);
        }

        public virtual Task<RoomStock?> FindRoomStockAsync(Guid roomId, CancellationToken cancellationToken = default)
        {
            return FindScopeAsync(roomId, null, null);
        }

        public virtual Task<RoomStock?> FindRoomAreaStockAsync(Guid roomId, Guid roomAreaId, CancellationToken cancellationToken = default)
        {
            return FindScopeAsync(roomId, roomAreaId, null);
        }

        public virtual Task<RoomStock?> FindRoomProductStockAsync(Guid roomId, Guid productId, CancellationToken cancellationToken = default)
        {
            // Finds the room-wide total for the product. Rows for that product in a specific area
            // are not returned, because RoomAreaId must be null.
            return FindScopeAsync(roomId, null, productId);
        }

        public virtual Task<RoomStock?> FindRoomAreaProductStockAsync(Guid roomId, Guid roomAreaId, Guid productId, CancellationToken cancellationToken = default)
        {
            return FindScopeAsync(roomId, roomAreaId, productId);
        }

        public virtual async Task<List<RoomStock>> GetListAsync(
            Guid roomId,
            Guid? roomAreaId = null,
            Guid? productId = null,
            CancellationToken cancellationToken = default)
        {
            // Unlike FindScopeAsync, a null roomAreaId or productId means no condition, so a call
            // with only roomId returns rows of all four scopes. Rows sort by RoomAreaId, then
            // ProductId, then Id, and a null Guid? sorts before any value, so the room total row
            // comes first.
            return (await GetQueryableAsync())
                .Where(e => e.RoomId == roomId)
                .WhereIf(roomAreaId.HasValue, e => e.RoomAreaId == roomAreaId)
                .WhereIf(productId.HasValue, e => e.ProductId == productId)
                .OrderBy(e => e.RoomAreaId).ThenBy(e => e.ProductId).ThenBy(e => e.Id)
                .ToList();
        }

        protected virtual async Task<RoomStock?> FindScopeAsync(Guid roomId, Guid? roomAreaId, Guid? productId)
        {
            // Nullable comparison means a null argument matches only rows where that id is null.
            // For example, (R, null, P) finds the room's product total and not the row for product
            // P in an area of R.
            return (await GetQueryableAsync()).FirstOrDefault(e => e.RoomId == roomId && e.RoomAreaId == roomAreaId && e.ProductId == productId);
        }
    }
}
