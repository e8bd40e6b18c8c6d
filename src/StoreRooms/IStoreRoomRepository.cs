/*
 * Declares the query contract for StoreRoom entities on top of the ABP repository. It offers a
 * filtered, sorted, paged list query and a count query that take the same optional filters, so a
 * caller can fetch one page and the total number of matches.
 */
using System;
using System.Collections.Generic;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SparePartManagement.StoreRooms
{
    public interface IStoreRoomRepository : IRepository<StoreRoom, Guid>
    {
        /// <summary>
        /// Every filter is optional. The defaults of int.MaxValue for maxResultCount and 0 for
        /// skipCount set no paging limit, so all matching rows are requested.
        /// </summary>
        Task<List<StoreRoom>> GetListAsync(
            string? filterText = null,
            string? name = null,
            string? code = null,
            string? position = null,
            string? maxLimit = null,
            bool? isEnabled = null,
            Guid? organizationUnitId = null,
            string? description = null,
            string sorting = null,
            int maxResultCount = int.MaxValue,
            int skipCount = 0,
            CancellationToken cancellationToken = default);

        Task<long> GetCountAsync(
            string? filterText = null,
            string? name = null,
            string? code = null,
            string? position = null,
            string? maxLimit = null,
            bool? isEnabled = null,
            Guid? organizationUnitId = null,
            string? description = null,
            CancellationToken cancellationToken = default);
    }
}
