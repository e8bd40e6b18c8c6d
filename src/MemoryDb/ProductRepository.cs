/*
 * Answers product queries from the in-memory store, joining products with their SKUs, stock
 * records, related entities and store forms. Every list and its count go through the same
 * ApplyFilter, whose room and shelf scope is taken from the SKUs that Skus returns. Builders such
 * as Navigation, StockRows and FormLines load whole tables into dictionaries or lookups once per
 * call and then join in memory, so a page is built with a fixed number of scans rather than
 * per-product queries. SortAndPage either sorts products and builds only the page, or, for count
 * sortings, builds every row first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.ProductCategories;
using Jalrinix.SparePartManagement.ProductFactories;
using Jalrinix.SparePartManagement.Products;
using Jalrinix.SparePartManagement.Products.Models;
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.ProductStocks;
using Jalrinix.SparePartManagement.StoreForms;
using Jalrinix.SparePartManagement.StoreForms.Models;
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Jalrinix.SparePartManagement.StoreRooms;
using Jalrinix.SparePartManagement.Suppliers;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories.MemoryDb;

namespace Jalrinix.SparePartManagement.MemoryDb
{
    /// <summary>
    /// Stock figures are sums of ProductSku.Num. Where a room and/or room area (shelf) is given, a
    /// product must have a SKU there, and its stock, expiry and form figures count only that scope.
    /// </summary>
    public class ProductRepository : MemoryDbRepository<Product, Guid>, IProductRepository, ITransientDependency
    {
        /// <summary>A SKU holding stock that expires within this many days from now is close to expiry.</summary>
        public const int CloseToExpiryDays = 30;

        /// <summary>
        /// Counts direct children only; grandchildren are not included.
        /// </summary>
        public virtual async Task<int> GetChildCountAsync(Guid id) => (await GetQueryableAsync()).Count(p => p.ParentId == id);

        /// <summary>
        /// All direct children, by Name, with no paging.
        /// </summary>
        public virtual async Task<List<Product>> GetChildrenAsync(Guid id) =>
            (await GetQueryableAsync()).Where(p => p.ParentId == id).OrderBy(p => p.Name).ToList();

        public virtual async Task<Product> FindByIdAndNoTracking(Guid id, CancellationToken cancellationToken = default)
        {
            // When no product has this id, copy is null and the null-conditional assignment below
            // is skipped, so null is returned.
            var copy = Copy(await FindAsync(id, cancellationToken: cancellationToken));
            // Gives the result its own collection over a new list, so adding or removing QR codes
            // on it leaves the collection it was read from unchanged; the ProductQrCode objects in
            // it are the same instances.
            copy?.QrCodes = new Collection<ProductQrCode>(copy.QrCodes.ToList());
            return copy;
        }

        /// <summary>
        /// Exact, case-sensitive match on ProductCode; the first match in store order is returned,
        /// or null.
        /// </summary>
        public virtual async Task<Product> FindByCodeAsync(string productCode, CancellationToken cancellationToken = default) =>
            (await GetQueryableAsync()).FirstOrDefault(p => p.ProductCode == productCode);

        /// <summary>Matches the product's own QrCode or any of its QrCodes.</summary>
        public virtual async Task<Product> FindByQrCodeAsync(string qrCode, CancellationToken cancellationToken = default) =>
            (await GetQueryableAsync()).FirstOrDefault(p => p.QrCode == qrCode || p.QrCodes.Any(q => q.QrCode == qrCode));

        /// <summary>
        /// Uses the shared filter with only the category set, so the page and
        /// GetCountByCategoryAsync agree; products come in Name order.
        /// </summary>
        public virtual async Task<List<Product>> GetListByCategoryAsync(Guid categoryId, int maxResultCount = int.MaxValue, int skipCount = 0, CancellationToken cancellationToken = default) =>
            ApplyFilter(await GetQueryableAsync(), productCategoryId: categoryId).OrderBy(Sorting(null)).PageBy(skipCount, maxResultCount).ToList();

        /// <summary>
        /// Same filter as GetListByCategoryAsync, without paging.
        /// </summary>
        public virtual async Task<int> GetCountByCategoryAsync(Guid categoryId, CancellationToken cancellationToken = default) =>
            ApplyFilter(await GetQueryableAsync(), productCategoryId: categoryId).Count();

        /// <summary>
        /// No room or shelf is passed, so ignoreEmptyStock here looks at the product's SKUs in
        /// every room.
        /// </summary>
        public virtual async Task<List<Product>> GetListAsync(string filterText = null, string name = null, string specification = null, decimal? singleLimitMin = null, decimal? singleLimitMax = null, int? warrantyMin = null, int? warrantyMax = null, WarrantyTypes? warrantyType = null, bool? isMustReturned = null, bool? isSupportScanning = null, string productCode = null, Guid? supplierId = null, Guid? productCategoryId = null, Guid? productFactoryId = null, List<Guid> ids = null, bool ignoreEmptyStock = false, string sorting = null, int maxResultCount = int.MaxValue, int skipCount = 0, CancellationToken cancellationToken = default) =>
            ApplyFilter(await GetQueryableAsync(), filterText, name, specification, singleLimitMin, singleLimitMax, warrantyMin, warrantyMax, warrantyType, isMustReturned, isSupportScanning, productCode, supplierId, productCategoryId, productFactoryId, ids, ignoreEmptyStock)
                .OrderBy(Sorting(sorting)).PageBy(skipCount, maxResultCount).ToList();

        /// <summary>
        /// Counts with the same filters as GetListAsync and no paging.
        /// </summary>
        public virtual async Task<long> GetCountAsync(string filterText = null, string name = null, string specification = null, decimal? singleLimitMin = null, decimal? singleLimitMax = null, int? warrantyMin = null, int? warrantyMax = null, WarrantyTypes? warrantyType = null, bool? isMustReturned = null, bool? isSupportScanning = null, string productCode = null, Guid? supplierId = null, Guid? productCategoryId = null, Guid? productFactoryId = null, List<Guid> ids = null, bool ignoreEmptyStock = false, CancellationToken cancellationToken = default) =>
            ApplyFilter(await GetQueryableAsync(), filterText, name, specification, singleLimitMin, singleLimitMax, warrantyMin, warrantyMax, warrantyType, isMustReturned, isSupportScanning, productCode, supplierId, productCategoryId, productFactoryId, ids, ignoreEmptyStock).LongCount();

        /// <summary>Null when the product has no SKU in the room.</summary>
        public virtual Task<ProductStockWithRoom> FindProductStockInRoomAsync(Guid productId, Guid roomId) =>
            Task.FromResult(StockRows(Skus(roomId, null).Where(s => s.ProductId == productId)).FirstOrDefault());

        public virtual Task<List<ProductStockWithRoom>> FindProductCategoryStockInRoomAsync(Guid productCategoryId, Guid roomId)
        {
            // Products are taken from the whole store by category; only those with a SKU in the
            // room produce a row, one per product with its quantity summed across the room.
            var products = ApplyFilter(Query<Product>(), productCategoryId: productCategoryId).Select(p => p.Id).ToHashSet();
            return Task.FromResult(StockRows(Skus(roomId, null).Where(s => products.Contains(s.ProductId))));
        }

        public virtual Task<List<ProductStockWithRoom>> GetProductStockInRoomsAsync(Guid productId, IEnumerable<Guid> roomIds)
        {
            // Repeated room ids collapse in the set, and rooms where the product has no SKU yield
            // no row.
            var rooms = roomIds.ToHashSet();
            return Task.FromResult(StockRows(Query<ProductSku>().Where(s => s.ProductId == productId && rooms.Contains(s.RoomId))));
        }

        /// <summary>A row with TotalQuantity 0 when the product has nothing on that shelf; the area must exist.</summary>
        public virtual async Task<ProductStockWithRoom> GetProductStockInRoomAreaAsync(Guid productId, Guid roomAreaId)
        {
            // Throws EntityNotFoundException for an unknown area; its RoomId fixes the room for
            // both the SKU query and the fallback row.
            var area = Query<StoreRoomArea>().FirstOrDefault(a => a.Id == roomAreaId) ?? throw new EntityNotFoundException(typeof(StoreRoomArea), roomAreaId);
            // Product, room and area are all fixed, so at most one grouped row exists. When there
            // is none the fallback row leaves TotalQuantity at its default of 0 and fills Product
            // and Room by lookup, which gives null for a missing record.
            return StockRows(Skus(area.RoomId, roomAreaId).Where(s => s.ProductId == productId), true).FirstOrDefault()
                ?? new ProductStockWithRoom { ProductId = productId, Product = await FindAsync(productId), RoomId = area.RoomId, Room = Table<StoreRoom>().GetValueOrDefault(area.RoomId), RoomAreaId = roomAreaId, RoomArea = area };
        }

        public virtual Task<List<ProductStockWithRoom>> GetChildrenStockInRoomAreaAsync(Guid parentProductId, Guid roomAreaId)
        {
            var children = Query<Product>().Where(p => p.ParentId == parentProductId).Select(p => p.Id).ToHashSet();
            // The room is not filtered, so a child's SKUs on this shelf are grouped by room as
            // well as shelf. Unlike GetProductStockInRoomAreaAsync, a child with no SKU on the
            // shelf gets no row at all.
            return Task.FromResult(StockRows(Skus(null, roomAreaId).Where(s => children.Contains(s.ProductId)), true));
        }

        /// <summary>
        /// A product qualifies when it has any SKU in the room, even one with zero quantity.
        /// </summary>
        public virtual async Task<List<Product>> GetListInRoomAsync(Guid roomId, string sorting = null, int maxResultCount = int.MaxValue, int skipCount = 0, CancellationToken cancellationToken = default) =>
            ApplyFilter(await GetQueryableAsync(), roomId: roomId).OrderBy(Sorting(sorting)).PageBy(skipCount, maxResultCount).ToList();

        public virtual async Task<int> GetCountInRoomAsync(Guid roomId, CancellationToken cancellationToken = default) =>
            ApplyFilter(await GetQueryableAsync(), roomId: roomId).Count();

        /// <summary>Null when there is no such product.</summary>
        public virtual async Task<ProductWithNavigationProperties> GetWithNavigationPropertiesAsync(Guid id, CancellationToken cancellationToken = default)
        {
            var product = await FindAsync(id, cancellationToken: cancellationToken);
            // All SKUs are passed, so StockWithRooms covers every room where the product has a
            // SKU.
            return product == null ? null : Navigation(Skus(null, null))(product);
        }

        /// <summary>
        /// Same filters as GetListWithNavigationPropertiesAsync, including the room, shelf and
        /// expiry ones, so its total matches those pages.
        /// </summary>
        public virtual async Task<long> GetCountWithNavigationPropertiesAsync(string filterText = null, string name = null, string specification = null, decimal? singleLimitMin = null, decimal? singleLimitMax = null, int? warrantyMin = null, int? warrantyMax = null, WarrantyTypes? warrantyType = null, bool? isMustReturned = null, bool? isSupportScanning = null, string productCode = null, Guid? supplierId = null, Guid? productCategoryId = null, Guid? productFactoryId = null, List<Guid> ids = null, bool ignoreEmptyStock = false, Guid? roomId = null, Guid? roomAreaId = null, bool? IsExpired = null, bool? IsCloseExpired = null, CancellationToken cancellationToken = default) =>
            ApplyFilter(await GetQueryableAsync(), filterText, name, specification, singleLimitMin, singleLimitMax, warrantyMin, warrantyMax, warrantyType, isMustReturned, isSupportScanning, productCode, supplierId, productCategoryId, productFactoryId, ids, ignoreEmptyStock, roomId, roomAreaId, IsExpired, IsCloseExpired).LongCount();

        /// <summary>
        /// Filtering, sorting and paging run on products first; navigation data is then built for
        /// the page only, with StockWithRooms limited to the room or shelf given.
        /// </summary>
        public virtual async Task<List<ProductWithNavigationProperties>> GetListWithNavigationPropertiesAsync(string filterText = null, string name = null, string specification = null, decimal? singleLimitMin = null, decimal? singleLimitMax = null, int? warrantyMin = null, int? warrantyMax = null, WarrantyTypes? warrantyType = null, bool? isMustReturned = null, bool? isSupportScanning = null, string productCode = null, Guid? supplierId = null, Guid? productCategoryId = null, Guid? productFactoryId = null, List<Guid> ids = null, bool ignoreEmptyStock = false, Guid? roomId = null, Guid? roomAreaId = null, bool? IsExpired = null, bool? IsCloseExpired = null, string sorting = null, int maxResultCount = int.MaxValue, int skipCount = 0, CancellationToken cancellationToken = default) =>
            ApplyFilter(await GetQueryableAsync(), filterText, name, specification, singleLimitMin, singleLimitMax, warrantyMin, warrantyMax, warrantyType, isMustReturned, isSupportScanning, productCode, supplierId, productCategoryId, productFactoryId, ids, ignoreEmptyStock, roomId, roomAreaId, IsExpired, IsCloseExpired)
                .OrderBy(Sorting(sorting)).PageBy(skipCount, maxResultCount).ToList().Select(Navigation(Skus(roomId, roomAreaId))).ToList();

        /// <summary>
        /// begin and end do not affect the count, because GetListWithFormsAsync also keeps products
        /// with no form lines in the range, showing zero counts for them.
        /// </summary>
        public virtual async Task<long> GetCountWithFormsAsync(DateTime? begin, DateTime? end, Guid? roomId = null, Guid? roomAreaId = null, string filterText = null, string name = null, string specification = null, decimal? singleLimitMin = null, decimal? singleLimitMax = null, int? warrantyMin = null, int? warrantyMax = null, WarrantyTypes? warrantyType = null, bool? isMustReturned = null, bool? isSupportScanning = null, string productCode = null, Guid? supplierId = null, Guid? productCategoryId = null, Guid? productFactoryId = null, List<Guid> ids = null, bool ignoreEmptyStock = false, CancellationToken cancellationToken = default) =>
            ApplyFilter(await GetQueryableAsync(), filterText, name, specification, singleLimitMin, singleLimitMax, warrantyMin, warrantyMax, warrantyType, isMustReturned, isSupportScanning, productCode, supplierId, productCategoryId, productFactoryId, ids, ignoreEmptyStock, roomId, roomAreaId).LongCount();

        /// <summary>withDetails fills FormItems: the counted forms with the product's snapshots on each.</summary>
        public virtual async Task<List<ProductWithForms>> GetListWithFormsAsync(DateTime? begin, DateTime? end, Guid? roomId = null, Guid? roomAreaId = null, string filterText = null, string name = null, string specification = null, decimal? singleLimitMin = null, decimal? singleLimitMax = null, int? warrantyMin = null, int? warrantyMax = null, WarrantyTypes? warrantyType = null, bool? isMustReturned = null, bool? isSupportScanning = null, string productCode = null, Guid? supplierId = null, Guid? productCategoryId = null, Guid? productFactoryId = null, List<Guid> ids = null, bool ignoreEmptyStock = false, bool withDetails = true, string sorting = null, int skipCount = 0, int maxResultCount = int.MaxValue, CancellationToken cancellationToken = default)
        {
            var query = ApplyFilter(await GetQueryableAsync(), filterText, name, specification, singleLimitMin, singleLimitMax, warrantyMin, warrantyMax, warrantyType, isMustReturned, isSupportScanning, productCode, supplierId, productCategoryId, productFactoryId, ids, ignoreEmptyStock, roomId, roomAreaId);
            // An empty count prefix means count fields are sorted as properties of
            // ProductWithForms itself, while other fields become Product.X.
            return SortAndPage(query, sorting, skipCount, maxResultCount, "", products =>
            {
                // Built once per call and shared by every row on the page.
                var skus = Skus(roomId, roomAreaId);
                var navigation = Navigation(skus);
                // Lines of valid forms in the time range and scope, keyed by the product on each
                // line, so each product's lines are found without rescanning.
                var lines = FormLines(begin, end, roomId, roomAreaId).ToLookup(l => l.StoreFormItem.ProductId);
                // Keyed by form and product together, so each form shows only this product's
                // snapshots.
                var snapshots = Query<StoreFormProductSnapshoot>().ToLookup(s => (s.FormId, s.ProductId));
                return products.Select(p =>
                {
                    // n already carries StockWithRooms limited to the scope, which the row reuses.
                    var n = navigation(p);
                    // Example: in-store lines of 5 and 3 and one out-store line of 2 give
                    // InStoreCount 8 and OutStoreCount 2, while TotalCount is the SKU stock now
                    // held in scope, not 8 minus 2.
                    var data = StoreData(p.Id, lines, skus);
                    // A form with several lines for the product appears once in FormItems, and
                    // forms are listed oldest operation first. Without details FormItems stays
                    // null.
                    return new ProductWithForms(n)
                    {
                        StockWithRooms = n.StockWithRooms,
                        InStoreCount = data.InStoreCount,
                        OutStoreCount = data.OutStoreCount,
                        TotalCount = data.TotalCount,
                        FormItems = withDetails
                            ? lines[p.Id].Select(l => l.StoreForm).Distinct().OrderBy(f => f.OperationTime)
                                .Select(f => new StoreFormWithProductSnapshoot { Form = f, Snapshoots = snapshots[(f.Id, p.Id)].ToList() }).ToList()
                            : null
                    };
                });
            });
        }

        /// <summary>includeStocks fills Stock and the stock per room and per room area; StoreFromCount is filled when asked or sorted on.</summary>
        public virtual async Task<List<ProductWithDetails>> GetListWithDetailsAsync(string filterText = null, string name = null, string specification = null, decimal? singleLimitMin = null, decimal? singleLimitMax = null, int? warrantyMin = null, int? warrantyMax = null, WarrantyTypes? warrantyType = null, bool? isMustReturned = null, bool? isSupportScanning = null, string productCode = null, Guid? supplierId = null, Guid? productCategoryId = null, Guid? productFactoryId = null, List<Guid> ids = null, bool ignoreEmptyStock = false, bool? includeStocks = false, Guid? roomId = null, Guid? roomAreaId = null, bool? includeStoreFromCount = false, DateTime? storeFromOperationBeginTime = null, DateTime? storeFromOperationEndTime = null, string sorting = null, int maxResultCount = int.MaxValue, int skipCount = 0, CancellationToken cancellationToken = default)
        {
            var query = ApplyFilter(await GetQueryableAsync(), filterText, name, specification, singleLimitMin, singleLimitMax, warrantyMin, warrantyMax, warrantyType, isMustReturned, isSupportScanning, productCode, supplierId, productCategoryId, productFactoryId, ids, ignoreEmptyStock, roomId, roomAreaId);
            // A null includeStocks is treated as false.
            var stocks = includeStocks == true;
            // Counts are computed whenever the sorting needs them, even if the caller did not ask,
            // because SortAndPage must sort on the finished rows.
            var counts = includeStoreFromCount == true || StoreFromCount.IsCountFieldSorting(sorting);
            // Sort terms that StoreFromCount recognises as count fields get the "StoreFromCount."
            // prefix, so they resolve against the nested counts on each row.
            return SortAndPage(query, sorting, skipCount, maxResultCount, nameof(ProductWithDetails.StoreFromCount) + ".", products =>
            {
                var skus = Skus(roomId, roomAreaId);
                var navigation = Navigation(skus);
                // Per-shelf rows for every product in scope; SKUs without a shelf are left out of
                // StockWithRoomAreas.
                var areas = StockRows(skus, true).ToLookup(r => r.ProductId);
                // Form lines are read only when counts are needed; otherwise lines stays null and
                // StoreData is never called.
                var lines = counts ? FormLines(storeFromOperationBeginTime, storeFromOperationEndTime, roomId, roomAreaId).ToLookup(l => l.StoreFormItem.ProductId) : null;
                return products.Select(navigation).Select(n =>
                {
                    var data = counts ? StoreData(n.Product.Id, lines, skus) : null;
                    // Without includeStocks, Stock is null and both stock lists are empty rather
                    // than null.
                    return new ProductWithDetails
                    {
                        Product = n.Product,
                        ProductCategory = n.ProductCategory,
                        ProductFactory = n.ProductFactory,
                        Supplier = n.Supplier,
                        Stock = stocks ? n.Stock : null,
                        StockWithRooms = stocks ? n.StockWithRooms : new List<ProductStockWithRoom>(),
                        StockWithRoomAreas = stocks ? areas[n.Product.Id].ToList() : new List<ProductStockWithRoom>(),
                        StoreFromCount = data == null ? null : new StoreFromCount { InStoreCount = data.InStoreCount, OutStoreCount = data.OutStoreCount, TotalCount = data.TotalCount }
                    };
                });
            });
        }

        /// <summary>
        /// includeStocks, includeStoreFromCount and the time range shape the rows, not which
        /// products exist, so the count uses only the product filters.
        /// </summary>
        public virtual async Task<int> GetCountWithDetailsAsync(string filterText = null, string name = null, string specification = null, decimal? singleLimitMin = null, decimal? singleLimitMax = null, int? warrantyMin = null, int? warrantyMax = null, WarrantyTypes? warrantyType = null, bool? isMustReturned = null, bool? isSupportScanning = null, string productCode = null, Guid? supplierId = null, Guid? productCategoryId = null, Guid? productFactoryId = null, List<Guid> ids = null, bool ignoreEmptyStock = false, bool? includeStocks = false, Guid? roomId = null, Guid? roomAreaId = null, bool? includeStoreFromCount = false, DateTime? storeFromOperationBeginTime = null, DateTime? storeFromOperationEndTime = null) =>
            ApplyFilter(await GetQueryableAsync(), filterText, name, specification, singleLimitMin, singleLimitMax, warrantyMin, warrantyMax, warrantyType, isMustReturned, isSupportScanning, productCode, supplierId, productCategoryId, productFactoryId, ids, ignoreEmptyStock, roomId, roomAreaId).Count();

        /// <summary>One row per SKU (in the room/area) of the filtered products, products in sorted order; ignoreEmptyStock also leaves out empty SKUs.</summary>
        public virtual async Task<List<ProductWithSkuModel>> GetListWithSkuAsync(string filterText = null, string name = null, string specification = null, decimal? singleLimitMin = null, decimal? singleLimitMax = null, int? warrantyMin = null, int? warrantyMax = null, WarrantyTypes? warrantyType = null, bool? isMustReturned = null, bool? isSupportScanning = null, string productCode = null, Guid? supplierId = null, Guid? productCategoryId = null, Guid? productFactoryId = null, List<Guid> ids = null, bool ignoreEmptyStock = false, Guid? roomId = null, Guid? roomAreaId = null, string sorting = null, int maxResultCount = int.MaxValue, int skipCount = 0, CancellationToken cancellationToken = default)
        {
            // Paging applies to SKU rows, not products. Example: product A with two SKUs, B with
            // none and C with one give rows A1, A2, C1; skipCount 1 and maxResultCount 2 return A2
            // and C1, and B never appears.
            var rows = SkuRows(ApplyFilter(await GetQueryableAsync(), filterText, name, specification, singleLimitMin, singleLimitMax, warrantyMin, warrantyMax, warrantyType, isMustReturned, isSupportScanning, productCode, supplierId, productCategoryId, productFactoryId, ids, ignoreEmptyStock, roomId, roomAreaId).OrderBy(Sorting(sorting)), ignoreEmptyStock, roomId, roomAreaId)
                .Skip(skipCount).Take(maxResultCount).ToList();
            // Navigation and the room and area tables are read once for the whole page.
            var navigation = Navigation(Skus(roomId, roomAreaId));
            var rooms = Table<StoreRoom>();
            var areas = Table<StoreRoomArea>();
            return rows.Select(r =>
            {
                var n = navigation(r.Product);
                // Product, Room and RoomArea are set on what Copy returns, not on r.Sku.
                var sku = Copy(r.Sku);
                (sku.Product, sku.Room, sku.RoomArea) = (r.Product, rooms.GetValueOrDefault(sku.RoomId), areas.GetValueOrDefault(sku.ShelfId ?? Guid.Empty));
                return new ProductWithSkuModel { Product = n.Product, Supplier = n.Supplier, ProductCategory = n.ProductCategory, ProductFactory = n.ProductFactory, Stock = n.Stock, ProductSku = sku };
            }).ToList();
        }

        /// <summary>
        /// Counts SKU rows with the same scope and empty-stock rule as GetListWithSkuAsync, so it
        /// totals its pages.
        /// </summary>
        public virtual async Task<int> GetCountWithSkuAsync(string filterText = null, string name = null, string specification = null, decimal? singleLimitMin = null, decimal? singleLimitMax = null, int? warrantyMin = null, int? warrantyMax = null, WarrantyTypes? warrantyType = null, bool? isMustReturned = null, bool? isSupportScanning = null, string productCode = null, Guid? supplierId = null, Guid? productCategoryId = null, Guid? productFactoryId = null, List<Guid> ids = null, bool ignoreEmptyStock = false, Guid? roomId = null, Guid? roomAreaId = null, CancellationToken cancellationToken = default) =>
            SkuRows(ApplyFilter(await GetQueryableAsync(), filterText, name, specification, singleLimitMin, singleLimitMax, warrantyMin, warrantyMax, warrantyType, isMustReturned, isSupportScanning, productCode, supplierId, productCategoryId, productFactoryId, ids, ignoreEmptyStock, roomId, roomAreaId), ignoreEmptyStock, roomId, roomAreaId).Count();

        /// <summary>
        /// The filters of every product list and its count. roomId/roomAreaId keep the products with a
        /// SKU there; ignoreEmptyStock and the expiry flags look at the SKUs in that scope (expiry at
        /// SKUs that still hold stock).
        /// </summary>
        protected virtual IQueryable<Product> ApplyFilter(IQueryable<Product> query, string filterText = null, string name = null, string specification = null, decimal? singleLimitMin = null, decimal? singleLimitMax = null, int? warrantyMin = null, int? warrantyMax = null, WarrantyTypes? warrantyType = null, bool? isMustReturned = null, bool? isSupportScanning = null, string productCode = null, Guid? supplierId = null, Guid? productCategoryId = null, Guid? productFactoryId = null, List<Guid> ids = null, bool ignoreEmptyStock = false, Guid? roomId = null, Guid? roomAreaId = null, bool? isExpired = null, bool? isCloseExpired = null)
        {
            // SKUs in the requested scope, grouped by product; with neither room nor shelf it
            // holds every SKU.
            var skus = Skus(roomId, roomAreaId).ToLookup(s => s.ProductId);
            // Read once so every product is compared against the same instant.
            var now = Clock.Now;
            var soon = now.AddDays(CloseToExpiryDays);
            // Text filters use Has, so null fields never match. A non-null but empty ids list
            // keeps no product. The scope filter only needs a SKU to exist there, even an empty
            // one; ignoreEmptyStock needs the scoped quantities to sum above 0. isExpired true
            // keeps products with some stocked SKU already past ExpiredTime, false keeps those
            // with none. isCloseExpired uses the window from now up to but excluding soon: a
            // stocked SKU expiring in 10 days counts, one expiring in exactly 30 days does not.
            return query
                .WhereIf(!string.IsNullOrWhiteSpace(filterText), p => Has(p.Name, filterText) || Has(p.Specification, filterText) || Has(p.ProductCode, filterText) || Has(p.QrCode, filterText) || Has(p.Remark, filterText))
                .WhereIf(!string.IsNullOrWhiteSpace(name), p => Has(p.Name, name))
                .WhereIf(!string.IsNullOrWhiteSpace(specification), p => Has(p.Specification, specification))
                .WhereIf(!string.IsNullOrWhiteSpace(productCode), p => Has(p.ProductCode, productCode))
                .WhereIf(singleLimitMin.HasValue, p => p.SingleLimit >= singleLimitMin)
                .WhereIf(singleLimitMax.HasValue, p => p.SingleLimit <= singleLimitMax)
                .WhereIf(warrantyMin.HasValue, p => p.Warranty >= warrantyMin)
                .WhereIf(warrantyMax.HasValue, p => p.Warranty <= warrantyMax)
                .WhereIf(warrantyType.HasValue, p => p.WarrantyType == warrantyType)
                .WhereIf(isMustReturned.HasValue, p => p.IsMustReturned == isMustReturned)
                .WhereIf(isSupportScanning.HasValue, p => p.IsSupportScanning == isSupportScanning)
                .WhereIf(supplierId.HasValue, p => p.SupplierId == supplierId)
                .WhereIf(productCategoryId.HasValue, p => p.ProductCategoryId == productCategoryId)
                .WhereIf(productFactoryId.HasValue, p => p.ProductFactoryId == productFactoryId)
                .WhereIf(ids != null, p => ids.Contains(p.Id))
                .WhereIf(roomId.HasValue || roomAreaId.HasValue, p => skus.Contains(p.Id))
                .WhereIf(ignoreEmptyStock, p => skus[p.Id].Sum(s => s.Num) > 0)
                .WhereIf(isExpired.HasValue, p => skus[p.Id].Any(s => s.Num > 0 && s.ExpiredTime < now) == isExpired)
                .WhereIf(isCloseExpired.HasValue, p => skus[p.Id].Any(s => s.Num > 0 && s.ExpiredTime >= now && s.ExpiredTime < soon) == isCloseExpired);
        }

        /// <summary>
        /// Sorts and pages the products, then builds the page. A sort on a count field builds every
        /// row and sorts the rows: count fields under countPrefix, other fields as Product.X.
        /// </summary>
        protected virtual List<T> SortAndPage<T>(IQueryable<Product> query, string sorting, int skipCount, int maxResultCount, string countPrefix, Func<List<Product>, IEnumerable<T>> build)
        {
            if (!StoreFromCount.IsCountFieldSorting(sorting))
            {
                // Normal path: products are sorted and paged first, so only the page's rows are
                // built.
                return build(query.OrderBy(Sorting(sorting)).PageBy(skipCount, maxResultCount).ToList()).ToList();
            }

            // Each comma-separated term is prefixed on its own: with prefix "StoreFromCount.", a
            // count term is placed after the prefix and "Name desc" becomes "Product.Name desc".
            var rowSorting = string.Join(",", sorting.Split(',').Select(s => (StoreFromCount.IsCountFieldSorting(s) ? countPrefix : "Product.") + s.Trim()));
            // Every filtered product is built into a row before sorting and paging, so cost grows
            // with the whole result rather than the page.
            return build(query.ToList()).AsQueryable().OrderBy(rowSorting).PageBy(skipCount, maxResultCount).ToList();
        }

        /// <summary>
        /// Room and shelf conditions are independent; giving both requires both, giving neither
        /// returns every SKU.
        /// </summary>
        protected virtual List<ProductSku> Skus(Guid? roomId, Guid? roomAreaId) =>
            Query<ProductSku>().WhereIf(roomId.HasValue, s => s.RoomId == roomId).WhereIf(roomAreaId.HasValue, s => s.ShelfId == roomAreaId).ToList();

        protected virtual IEnumerable<(Product Product, ProductSku Sku)> SkuRows(IQueryable<Product> products, bool ignoreEmpty, Guid? roomId, Guid? roomAreaId)
        {
            // With ignoreEmpty only SKUs whose Num is above 0 remain.
            var skus = Skus(roomId, roomAreaId).Where(s => !ignoreEmpty || s.Num > 0).ToLookup(s => s.ProductId);
            // Products keep the order of the incoming query and each yields one row per SKU, so
            // products without SKUs drop out.
            return products.ToList().SelectMany(p => skus[p.Id].Select(s => (p, s)));
        }

        /// <summary>Sums SKU quantities per product and room, or per product, room and room area (SKUs on a shelf only).</summary>
        protected virtual List<ProductStockWithRoom> StockRows(IEnumerable<ProductSku> skus, bool byArea = false)
        {
            // Lookup tables are read once per call, so each group's Product, Room and RoomArea
            // come from a dictionary; missing ones come back null.
            var products = Table<Product>();
            var rooms = Table<StoreRoom>();
            var areas = Table<StoreRoomArea>();
            // Example for one product in one room: SKUs of 4 on shelf S1, 1 on S2 and 2 with no
            // shelf give a single room row of 7, or by area rows of 4 and 1 with the shelfless SKU
            // left out. Without byArea the area key is null, so all shelves of a room merge.
            return skus.Where(s => !byArea || s.ShelfId.HasValue)
                .GroupBy(s => (s.ProductId, s.RoomId, AreaId: byArea ? s.ShelfId : null))
                .Select(g => new ProductStockWithRoom
                {
                    ProductId = g.Key.ProductId,
                    Product = products.GetValueOrDefault(g.Key.ProductId),
                    RoomId = g.Key.RoomId,
                    Room = rooms.GetValueOrDefault(g.Key.RoomId),
                    RoomAreaId = g.Key.AreaId,
                    RoomArea = areas.GetValueOrDefault(g.Key.AreaId ?? Guid.Empty),
                    TotalQuantity = g.Sum(s => s.Num)
                }).ToList();
        }

        /// <summary>Fills a product's supplier, category, factory, stock record and stock per room (from the given SKUs).</summary>
        protected virtual Func<Product, ProductWithNavigationProperties> Navigation(List<ProductSku> skus)
        {
            // Tables and lookups are built once when Navigation is called; the returned function
            // reuses them for every product it maps.
            var suppliers = Table<Supplier>();
            var categories = Table<ProductCategory>();
            var factories = Table<ProductFactory>();
            // Only the first ProductStock of each product is used as its Stock; a product without
            // one gets null.
            var stocks = Query<ProductStock>().ToLookup(s => s.ProductId);
            // Stock per room comes from the SKUs passed in, so the caller's room or shelf scope
            // carries into StockWithRooms.
            var rooms = StockRows(skus).ToLookup(r => r.ProductId);
            // Missing related records give null rather than throwing.
            return p => new ProductWithNavigationProperties
            {
                Product = p,
                Supplier = suppliers.GetValueOrDefault(p.SupplierId ?? Guid.Empty),
                ProductCategory = categories.GetValueOrDefault(p.ProductCategoryId ?? Guid.Empty),
                ProductFactory = factories.GetValueOrDefault(p.ProductFactoryId ?? Guid.Empty),
                Stock = stocks[p.Id].FirstOrDefault(),
                StockWithRooms = rooms[p.Id].ToList()
            };
        }

        /// <summary>The lines (in the room/area when given) of valid forms operated within [begin, end].</summary>
        protected virtual List<StoreFormWithItemModel> FormLines(DateTime? begin, DateTime? end, Guid? roomId, Guid? roomAreaId) =>
            Query<StoreForm>().Where(f => !f.IsInvalid)
                .WhereIf(begin.HasValue, f => f.OperationTime >= begin)
                .WhereIf(end.HasValue, f => f.OperationTime <= end)
                .SelectMany(f => f.Items, (f, i) => new StoreFormWithItemModel { StoreForm = f, StoreFormItem = i })
                .WhereIf(roomId.HasValue, l => l.StoreFormItem.RoomId == roomId)
                .WhereIf(roomAreaId.HasValue, l => l.StoreFormItem.ShelfId == roomAreaId)
                .ToList();

        /// <summary>In-store and out-store quantities on the product's form lines; TotalCount is its current SKU stock.</summary>
        protected static ProductStoreData StoreData(Guid productId, ILookup<Guid, StoreFormWithItemModel> lines, IEnumerable<ProductSku> skus) => new()
        {
            ProductId = productId,
            InStoreCount = lines[productId].Where(l => l.StoreForm.FormType.IsInStore()).Sum(l => l.StoreFormItem.Num),
            OutStoreCount = lines[productId].Where(l => l.StoreForm.FormType.IsOutStore()).Sum(l => l.StoreFormItem.Num),
            TotalCount = skus.Where(s => s.ProductId == productId).Sum(s => s.Num)
        };

        /// <summary>
        /// Loads every entity of T into a dictionary by Id; it is rebuilt on each call, so callers
        /// keep the result for a whole page.
        /// </summary>
        protected virtual Dictionary<Guid, T> Table<T>() where T : class, IEntity<Guid> => Query<T>().ToDictionary(e => e.Id);

        /// <summary>
        /// Products are sorted by Name when no sorting is given.
        /// </summary>
        protected static string Sorting(string sorting) => string.IsNullOrWhiteSpace(sorting) ? nameof(Product.Name) : sorting;

        /// <summary>
        /// Ordinal, case-sensitive substring test that treats a null field as no match.
        /// </summary>
        private static bool Has(string field, string text) => field != null && field.Contains(text);
    }
}
