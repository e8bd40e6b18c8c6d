/*
 * Data-access contract for request form items, built on the ABP generic repository keyed by Guid.
 * Three query shapes share one filter set: items with navigation data, plain items, and a count.
 * The count accepts productId like the navigation query but takes no sorting or paging, so it
 * pairs with GetListWithNavigationPropertiesAsync when a page and its total are built from one set
 * of arguments.
 */
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.Products;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SparePartManagement.RequestFormItems;

public interface IRequestFormItemRepository : IRepository<RequestFormItem, Guid>
{
    /// <summary>
    /// Single-item lookup that returns the item wrapped together with its navigation properties.
    /// </summary>
    Task<RequestFormItemWithNavigationProperties> GetWithNavigationPropertiesAsync(
        Guid id,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// numMin and numMax bound the Num value as a range. maxResultCount defaults to int.MaxValue
    /// and skipCount to 0, so a caller who omits them sets no page bound.
    /// </summary>
    Task<List<RequestFormItemWithNavigationProperties>> GetListWithNavigationPropertiesAsync(
        string? filterText = null,
        Guid?  requestFormId = null,
        Guid?  productSkuId = null,
        decimal?  numMin = null,
        decimal?  numMax = null,
        string? remark = null,
        Guid?  productId = null,
        string? sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the same filters as the navigation query except productId, which this overload does
    /// not offer.
    /// </summary>
    Task<List<RequestFormItem>> GetListAsync(
        string? filterText = null,
        Guid?  requestFormId = null,
        Guid?  productSkuId = null,
        decimal?  numMin = null,
        decimal?  numMax = null,
        string? remark = null,
        string? sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default);

    Task<long> GetCountAsync(
        string? filterText = null,
        Guid?  requestFormId = null,
        Guid?  productSkuId = null,
        decimal?  numMin = null,
        decimal?  numMax = null,
        string? remark = null,
        Guid? productId = null,
        CancellationToken cancellationToken = default);
}
