/*
 * Stores ProductFactory records. It offers a separate read by id plus a filtered, sorted, paged
 * list. A matching count takes the same name, code, address, contact and phone filters, so a pager
 * should give both identical values.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SparePartManagement.ProductFactories;

/// <summary>
/// 医疗用品生产商仓储接口
/// </summary>
public interface IProductFactoryRepository : IRepository<ProductFactory, Guid>
{
    /// <summary>
    /// A read by id kept apart from the inherited IRepository lookups; the cancellation token may
    /// be omitted.
    /// </summary>
    Task<ProductFactory> FindNoTrackingAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// 获取医疗用品生产商列表
    /// </summary>
    Task<List<ProductFactory>> GetListAsync(
        string filterText = null,
        string factoryName = null,
        string factoryCode = null,
        string address = null,
        string contacts = null,
        string tel = null,
        string sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// 获取医疗用品生产商记录数
    /// </summary>
    Task<long> GetCountAsync(
        string filterText = null,
        string factoryName = null,
        string factoryCode = null,
        string address = null,
        string contacts = null,
        string tel = null,
        CancellationToken cancellationToken = default);
}
