/*
 * Reads SKU rows in three ways. One gets the SKUs of several child products at a single room and
 * shelf. Another is a filtered, sorted, paged list with a matching count. The last is a decimal
 * sum for one product.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SparePartManagement.ProductSkus;

public interface IProductSkuRepository : IRepository<ProductSku, Guid>
{
    /// <summary>
    /// Unlike the list filters, roomId and shelfId are required here and only the production date
    /// is optional.
    /// </summary>
    Task<List<ProductSku>> GetChildrenAsync(List<Guid> childrenProductIds, Guid roomId, Guid shelfId,
        DateTime? productDate = null);

    /// <summary>
    /// ignoreEmpty and includeDetails default to false. GetCountAsync takes the same filters in the
    /// same order, without includeDetails, sorting and paging.
    /// </summary>
    Task<List<ProductSku>> GetListAsync(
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
        CancellationToken cancellationToken = default);

    Task<long> GetCountAsync(
        Guid? productId = null,
        DateTime? productionDateMin = null,
        DateTime? productionDateMax = null,
        Guid? roomId = null,
        Guid? shelfId = null,
        decimal? numMin = null,
        decimal? numMax = null,
        bool ignoreEmpty = false,
        CancellationToken cancellationToken = default);

    Task<decimal> SumAsync(Guid productId);
}
