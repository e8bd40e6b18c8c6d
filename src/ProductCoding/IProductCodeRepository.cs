/*
 * Finds a ProductCode record by product id or by code. It also reads one product's ProductCodeItem
 * rows a page at a time, with both paging values required.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SparePartManagement.ProductCoding;

public interface IProductCodeRepository : IRepository<ProductCode, Guid>
{
    Task<ProductCode> FindByProductIdAsync(Guid productId,CancellationToken cancellationToken=default);

    Task<List<ProductCodeItem>> GetItemsAsync(Guid productId, int skipCount, int maxResultCount);

    Task<ProductCode> FindByCodeAsync(string code);
}
