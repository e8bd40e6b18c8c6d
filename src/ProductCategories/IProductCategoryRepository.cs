/*
 * Queries the ProductCategory tree. It adds lookups by code or name to the inherited tree
 * repository contract. It also has two pairs of filtered, sorted, paged list and count queries:
 * one returns plain categories, the other ProductCategoryWithStock rows. Each list and its count
 * take the same filters, so a pager should send the same values to both.
 */
using Jalrinix.Abp.Trees;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SparePartManagement.ProductCategories;

/// <summary>
/// 药品种类 Repository 接口
/// </summary>
public interface IProductCategoryRepository : ITreeRepository<ProductCategory>
{
    Task<ProductCategory> FindByCodeAsync(string code); 
    /// <summary>
    /// Unlike FindByCodeAsync, this lookup also takes an optional parentId and a cancellation
    /// token.
    /// </summary>
    Task<ProductCategory> FindByNameAsync(string name, Guid? parentId = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Its filters match GetCountAsync one for one. The total for a page should be requested with
    /// identical filter values, leaving out sorting and paging.
    /// </summary>
    Task<List<ProductCategory>> GetListAsync(
        string filterText = null,
        string name = null,
        string description = null,
        bool? isMustReturned = null,
            string sorting = null,
            int maxResultCount = int.MaxValue,
            int skipCount = 0,
            CancellationToken cancellationToken = default);

    Task<long> GetCountAsync(
        string filterText = null,
        string name = null,
        string description = null,
        bool? isMustReturned = null,
            CancellationToken cancellationToken = default);


    /// <summary>
    /// Takes the same filters and paging as GetListAsync but yields ProductCategoryWithStock.
    /// GetCountWithStockAsync gives the matching total.
    /// </summary>
    Task<List<ProductCategoryWithStock>> GetListWithStockAsync(
        string filterText = null,
        string name = null,
        string description = null,
        bool? isMustReturned = null,
            string sorting = null,
            int maxResultCount = int.MaxValue,
            int skipCount = 0,
            CancellationToken cancellationToken = default);

    Task<long> GetCountWithStockAsync(
        string filterText = null,
        string name = null,
        string description = null,
        bool? isMustReturned = null,
            CancellationToken cancellationToken = default);
}
