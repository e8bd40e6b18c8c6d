/*
 * Queries products. It finds products by id, code or QR code and lists children of a product. It
 * lists products by category or room and gives per-room and per-area stock views. It also has
 * filtered list and count pairs that return plain products or richer models with navigation
 * properties, forms, details or SKUs. Each filtered, paged list has a count partner with the same
 * filters in the same order. Paging defaults to maxResultCount int.MaxValue from skipCount 0.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
using Jalrinix.SparePartManagement.Products.Models;

namespace Jalrinix.SparePartManagement.Products;

public interface IProductRepository : IRepository<Product, Guid>
{
    /// <summary>
    /// Takes the same parent id as GetChildrenAsync but returns only an int. A caller that just
    /// needs to know whether children exist can skip loading the list.
    /// </summary>
    Task<int> GetChildCountAsync(Guid id);
    Task<List<Product>> GetChildrenAsync(Guid id);
    
    /// <summary>
    /// A read by id kept apart from the inherited IRepository lookups, with an optional
    /// cancellation token.
    /// </summary>
    Task<Product> FindByIdAndNoTracking(Guid id, CancellationToken cancellationToken = default);
    Task<Product> FindByCodeAsync(string productCode, CancellationToken cancellationToken = default);
    Task<Product> FindByQrCodeAsync(string qrCode, CancellationToken cancellationToken = default);
    /// <summary>
    /// Pages the products of one category. GetCountByCategoryAsync returns the int total for the
    /// same categoryId.
    /// </summary>
    Task<List<Product>> GetListByCategoryAsync(Guid categoryId,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default);
    Task<int> GetCountByCategoryAsync(Guid categoryId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Every filter is optional. Ranges come as nullable Min and Max pairs, such as
    /// singleLimitMin/singleLimitMax and warrantyMin/warrantyMax. warrantyType is a separate
    /// filter, and ignoreEmptyStock defaults to false.
    /// </summary>
    Task<List<Product>> GetListAsync(
        string filterText = null,
        string name = null,
        string specification = null,
        decimal? singleLimitMin = null,
        decimal? singleLimitMax = null,
        int? warrantyMin = null,
        int? warrantyMax = null,
        WarrantyTypes? warrantyType = null,
        bool? isMustReturned = null,
        bool? isSupportScanning = null,
        string productCode = null,
        Guid? supplierId = null,
        Guid? productCategoryId = null,
        Guid? productFactoryId = null,
        List<Guid> ids=null,
        bool ignoreEmptyStock = false,
        string sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default);   
    /// <summary>
    /// Takes exactly the filters of GetListAsync in the same order, without sorting and paging. A
    /// pager can forward the same filter values to both and get a page and a long total that agree.
    /// </summary>
    Task<long> GetCountAsync(
        string filterText = null,
        string name = null,
        string specification = null,
        decimal? singleLimitMin = null,
        decimal? singleLimitMax = null,
        int? warrantyMin = null,
        int? warrantyMax = null,
        WarrantyTypes? warrantyType = null,
        bool? isMustReturned = null,
        bool? isSupportScanning = null,
        string productCode = null,
        Guid? supplierId = null,
        Guid? productCategoryId = null,
        Guid? productFactoryId = null,
        List<Guid> ids = null,
        bool ignoreEmptyStock = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The single-room, single-product stock view returns one ProductStockWithRoom.
    /// </summary>
    Task<ProductStockWithRoom> FindProductStockInRoomAsync(Guid productId, Guid roomId);
    /// <summary>
    /// The category-wide form of the room view: one category id and one room, with a list back.
    /// </summary>
    Task<List<ProductStockWithRoom>> FindProductCategoryStockInRoomAsync(Guid productCategoryId, Guid roomId);
    /// <summary>
    /// The multi-room form: one product and any sequence of room ids, returning a list.
    /// </summary>
    Task<List<ProductStockWithRoom>> GetProductStockInRoomsAsync(Guid productId, IEnumerable<Guid> roomIds);
    /// <summary>
    /// The area form for one product, returning one ProductStockWithRoom for the given roomAreaId.
    /// </summary>
    Task<ProductStockWithRoom> GetProductStockInRoomAreaAsync(Guid productId, Guid roomAreaId);
    /// <summary>
    /// Gives the stock of a parent product's children within one room area, as a list.
    /// </summary>
    Task<List<ProductStockWithRoom>> GetChildrenStockInRoomAreaAsync(Guid parentProductId, Guid roomAreaId);
    /// <summary>
    /// Pages the products for a room. GetCountInRoomAsync takes the same roomId and returns an int
    /// total.
    /// </summary>
    Task<List<Product>> GetListInRoomAsync(Guid roomId, string sorting = null, int maxResultCount = int.MaxValue, int skipCount = 0, CancellationToken cancellationToken = default);
    Task<int> GetCountInRoomAsync(Guid roomId, CancellationToken cancellationToken = default);
    Task<ProductWithNavigationProperties> GetWithNavigationPropertiesAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the GetCountAsync filters plus roomId, roomAreaId, IsExpired and IsCloseExpired. The
    /// two expiry flags start with a capital letter, unlike the other parameters, and named
    /// arguments must spell them that way.
    /// </summary>
    Task<long> GetCountWithNavigationPropertiesAsync(string filterText = null, string name = null, string specification = null, decimal? singleLimitMin = null, decimal? singleLimitMax = null, int? warrantyMin = null, int? warrantyMax = null, WarrantyTypes? warrantyType = null, bool? isMustReturned = null, bool? isSupportScanning = null, string productCode = null, Guid? supplierId = null, Guid? productCategoryId = null, Guid? productFactoryId = null, List<Guid> ids = null, bool ignoreEmptyStock = false, Guid? roomId = null, Guid? roomAreaId = null, bool?IsExpired=null, bool? IsCloseExpired=null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Same filters in the same order as GetCountWithNavigationPropertiesAsync, then sorting and
    /// paging. The same filter values should go to both for a page and total that agree.
    /// </summary>
    Task<List<ProductWithNavigationProperties>> GetListWithNavigationPropertiesAsync(string filterText = null, string name = null, string specification = null, decimal? singleLimitMin = null, decimal? singleLimitMax = null, int? warrantyMin = null, int? warrantyMax = null, WarrantyTypes? warrantyType = null, bool? isMustReturned = null, bool? isSupportScanning = null, string productCode = null, Guid? supplierId = null, Guid? productCategoryId = null, Guid? productFactoryId = null, List<Guid> ids = null, bool ignoreEmptyStock = false, Guid? roomId = null, Guid? roomAreaId = null,bool? IsExpired=null, bool? IsCloseExpired=null, string sorting = null, int maxResultCount = int.MaxValue, int skipCount = 0, CancellationToken cancellationToken = default);

	#region UI层使用
	/// <summary>
	/// begin and end are nullable but have no default, so each caller must pass them, even as null.
	/// roomId and roomAreaId come before the text filters here, unlike in the navigation-property
	/// queries.
	/// </summary>
	Task<long> GetCountWithFormsAsync(DateTime? begin, DateTime? end,Guid? roomId = null, Guid? roomAreaId = null, string filterText = null, string name = null, string specification = null, decimal? singleLimitMin = null, decimal? singleLimitMax = null, int? warrantyMin = null, int? warrantyMax = null, WarrantyTypes? warrantyType = null, bool? isMustReturned = null, bool? isSupportScanning = null, string productCode = null, Guid? supplierId = null, Guid? productCategoryId = null, Guid? productFactoryId = null, List<Guid> ids = null, bool ignoreEmptyStock = false, CancellationToken cancellationToken = default);
	/// <summary>
	/// Matches GetCountWithFormsAsync's filters and order, then adds withDetails (default true) and
	/// paging. skipCount comes before maxResultCount here, the reverse of the other list methods,
	/// so positional paging arguments must be swapped.
	/// </summary>
	Task<List<ProductWithForms>> GetListWithFormsAsync(DateTime? begin, DateTime? end, Guid? roomId = null, Guid? roomAreaId = null, string filterText = null, string name = null, string specification = null, decimal? singleLimitMin = null, decimal? singleLimitMax = null, int? warrantyMin = null, int? warrantyMax = null, WarrantyTypes? warrantyType = null, bool? isMustReturned = null, bool? isSupportScanning = null, string productCode = null, Guid? supplierId = null, Guid? productCategoryId = null, Guid? productFactoryId = null, List<Guid> ids = null, bool ignoreEmptyStock = false, bool withDetails=true,  string sorting = null, int skipCount = 0, int maxResultCount = int.MaxValue, CancellationToken cancellationToken = default);


	/// <summary>
	/// After the shared filters come includeStocks, roomId, roomAreaId, includeStoreFromCount and
	/// an optional storeFromOperation begin/end window. The nullable include flags default to
	/// false.
	/// </summary>
	Task<List<ProductWithDetails>> GetListWithDetailsAsync(string filterText = null, string name = null, string specification = null, decimal? singleLimitMin = null, decimal? singleLimitMax = null, int? warrantyMin = null, int? warrantyMax = null, WarrantyTypes? warrantyType = null, bool? isMustReturned = null, bool? isSupportScanning = null, string productCode = null, Guid? supplierId = null, Guid? productCategoryId = null, Guid? productFactoryId = null, List<Guid> ids = null, bool ignoreEmptyStock = false, bool? includeStocks = false, Guid? roomId = null, Guid? roomAreaId = null, bool? includeStoreFromCount = false, DateTime? storeFromOperationBeginTime = null, DateTime? storeFromOperationEndTime = null, string sorting = null, int maxResultCount = int.MaxValue, int skipCount = 0, CancellationToken cancellationToken = default);
	/// <summary>
	/// Takes the same filters as GetListWithDetailsAsync, include flags and time window included.
	/// It returns an int and accepts no cancellation token.
	/// </summary>
	Task<int> GetCountWithDetailsAsync(string filterText = null, string name = null, string specification = null, decimal? singleLimitMin = null, decimal? singleLimitMax = null, int? warrantyMin = null, int? warrantyMax = null, WarrantyTypes? warrantyType = null, bool? isMustReturned = null, bool? isSupportScanning = null, string productCode = null, Guid? supplierId = null, Guid? productCategoryId = null, Guid? productFactoryId = null, List<Guid> ids = null, bool ignoreEmptyStock = false, bool? includeStocks = false, Guid? roomId = null, Guid? roomAreaId = null, bool? includeStoreFromCount = false, DateTime? storeFromOperationBeginTime = null, DateTime? storeFromOperationEndTime = null);


	/// <summary>
	/// Takes the shared filters plus roomId and roomAreaId and returns ProductWithSkuModel rows.
	/// GetCountWithSkuAsync takes the same filters in the same order and returns an int.
	/// </summary>
	Task<List<ProductWithSkuModel>> GetListWithSkuAsync(string filterText = null, string name = null, string specification = null, decimal? singleLimitMin = null, decimal? singleLimitMax = null, int? warrantyMin = null, int? warrantyMax = null, WarrantyTypes? warrantyType = null, bool? isMustReturned = null, bool? isSupportScanning = null, string productCode = null, Guid? supplierId = null, Guid? productCategoryId = null, Guid? productFactoryId = null, List<Guid> ids = null, bool ignoreEmptyStock = false, Guid? roomId = null, Guid? roomAreaId = null,  string sorting = null, int maxResultCount = int.MaxValue, int skipCount = 0, CancellationToken cancellationToken = default);
	Task<int> GetCountWithSkuAsync(string filterText = null, string name = null, string specification = null, decimal? singleLimitMin = null, decimal? singleLimitMax = null, int? warrantyMin = null, int? warrantyMax = null, WarrantyTypes? warrantyType = null, bool? isMustReturned = null, bool? isSupportScanning = null, string productCode = null, Guid? supplierId = null, Guid? productCategoryId = null, Guid? productFactoryId = null, List<Guid> ids = null, bool ignoreEmptyStock = false, Guid? roomId = null, Guid? roomAreaId = null, CancellationToken cancellationToken = default);

	#endregion
}
