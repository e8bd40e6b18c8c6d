/*
 * Reads and filters stored product SKUs from the in-memory store and can attach each SKU's
 * product, room and room area objects. The list and count methods share ApplyFilter, so a page and
 * its total always apply the same conditions. FillDetails is the one path that resolves related
 * entities, and both IncludeDetails and GetListAsync use it. It builds id lookups over every
 * product, room and room area, then assigns them to the given SKUs in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.Products;
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Jalrinix.SparePartManagement.StoreRooms;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.MemoryDb;

namespace Jalrinix.SparePartManagement.MemoryDb
{
    /// <summary>
    /// Runs against the in-memory store, so each query below is LINQ over objects and its
    /// comparisons follow C# rules for nullable values.
    /// </summary>
    public class ProductSkuRepository : MemoryDbRepository<ProductSku, Guid>, IProductSkuRepository, ITransientDependency
    {
        /// <summary>
        /// The production date takes part in the SKU's identity, so a null productDate matches the
        /// SKUs without one.
        /// </summary>
        public virtual async Task<List<ProductSku>> GetChildrenAsync(List<Guid> childrenProductIds, Guid roomId, Guid shelfId, DateTime? productDate = null)
        {
            // All four conditions must hold, so a SKU of a listed product on another shelf or in
            // another room is left out. An empty childrenProductIds list returns an empty list.
            return (await GetQueryableAsync())
                .Where(e => childrenProductIds.Contains(e.ProductId) && e.RoomId == roomId && e.ShelfId == shelfId && e.ProductionDate == productDate)
                .ToList();
        }

        /// <summary>
        /// Resolves the related objects on the same instance through FillDetails and returns that
        /// instance, so callers see the change on the entity they passed in.
        /// </summary>
        protected override ProductSku IncludeDetails(ProductSku entity)
        {
            // FillDetails takes a collection, so the single entity is wrapped in a one-element
            // array.
            FillDetails(new[] { entity });
            return entity;
        }

        public virtual async Task<List<ProductSku>> GetListAsync(
            Guid? productId = null,
            DateTime? productionDateMin = null,
            DateTime? productionDateMax = null,
            Guid? roomId = null,
            Guid? shelfId = null,
            decimal? numMin = null,
            decimal? numMax = null,
            bool ignoreEmpty = false,
            string sorting = null,
            int maxResultCount = int.MaxValue,
            int skipCount = 0,
            bool includeDetails = false,
            CancellationToken cancellationToken = default)
        {
            // Filtering runs before sorting and paging, so skipCount and maxResultCount count only
            // the matching SKUs.
            var query = ApplyFilter(await GetQueryableAsync(), productId, productionDateMin, productionDateMax, roomId, shelfId, numMin, numMax, ignoreEmpty);
            // The sorting text is parsed by System.Linq.Dynamic.Core, so it must name real
            // properties, for example "Num desc". The default sorts by CreationTime and then by
            // Id, which fixes the order of SKUs created at the same moment so pages don't overlap.
            var list = query.OrderBy(string.IsNullOrWhiteSpace(sorting) ? $"{nameof(ProductSku.CreationTime)}, {nameof(ProductSku.Id)}" : sorting)
                .PageBy(skipCount, maxResultCount)
                .ToList();
            // Details are filled after paging, so only the returned page is resolved, but
            // FillDetails still loads all products, rooms and areas to build its lookups.
            if (includeDetails)
            {
                FillDetails(list);
            }

            return list;
        }

        public virtual async Task<long> GetCountAsync(
            Guid? productId = null,
            DateTime? productionDateMin = null,
            DateTime? productionDateMax = null,
            Guid? roomId = null,
            Guid? shelfId = null,
            decimal? numMin = null,
            decimal? numMax = null,
            bool ignoreEmpty = false,
            CancellationToken cancellationToken = default)
        {
            // Takes the same filter arguments in the same order as GetListAsync, so its total
            // matches what that method would page through.
            return ApplyFilter(await GetQueryableAsync(), productId, productionDateMin, productionDateMax, roomId, shelfId, numMin, numMax, ignoreEmpty).LongCount();
        }

        public virtual async Task<decimal> SumAsync(Guid productId)
        {
            // Adds Num over every SKU of the product, across all rooms, shelves and production
            // dates, and includes empty SKUs. For example, SKUs of 4 and 6 give 10, and a product
            // with no SKUs gives 0.
            return (await GetQueryableAsync()).Where(e => e.ProductId == productId).Sum(e => e.Num);
        }

        /// <summary>ignoreEmpty leaves out the SKUs that hold nothing (Num of 0 or less).</summary>
        protected virtual IQueryable<ProductSku> ApplyFilter(
            IQueryable<ProductSku> query,
            Guid? productId,
            DateTime? productionDateMin,
            DateTime? productionDateMax,
            Guid? roomId,
            Guid? shelfId,
            decimal? numMin,
            decimal? numMax,
            bool ignoreEmpty)
        {
            // Each condition is added only when its argument is set, and the added conditions are
            // ANDed together. All bounds are inclusive, so numMin 5 keeps a SKU with Num 5. A SKU
            // whose ProductionDate is null fails any date bound, because a lifted comparison with
            // null is false.
            return query
                .WhereIf(productId.HasValue, e => e.ProductId == productId)
                .WhereIf(productionDateMin.HasValue, e => e.ProductionDate >= productionDateMin)
                .WhereIf(productionDateMax.HasValue, e => e.ProductionDate <= productionDateMax)
                .WhereIf(roomId.HasValue, e => e.RoomId == roomId)
                .WhereIf(shelfId.HasValue, e => e.ShelfId == shelfId)
                .WhereIf(numMin.HasValue, e => e.Num >= numMin)
                .WhereIf(numMax.HasValue, e => e.Num <= numMax)
                .WhereIf(ignoreEmpty, e => e.Num > 0);
        }

        /// <summary>Sets each SKU's product, room and room area (shelf) from their aggregates.</summary>
        protected virtual void FillDetails(IReadOnlyCollection<ProductSku> skus)
        {
            // Lookups are keyed by Id. A SKU whose ProductId or RoomId has no matching entry gets
            // null instead of an exception.
            var products = Query<Product>().ToDictionary(e => e.Id);
            var rooms = Query<StoreRoom>().ToDictionary(e => e.Id);
            var areas = Query<StoreRoomArea>().ToDictionary(e => e.Id);
            foreach (var sku in skus)
            {
                sku.Product = products.GetValueOrDefault(sku.ProductId);
                sku.Room = rooms.GetValueOrDefault(sku.RoomId);
                // A SKU without a ShelfId gets a null RoomArea, which clears any value it had
                // before.
                sku.RoomArea = sku.ShelfId.HasValue ? areas.GetValueOrDefault(sku.ShelfId.Value) : null;
            }
        }
    }
}
