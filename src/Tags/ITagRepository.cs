/*
 * Declares filtered, sorted, paged list and count queries for Tag entities. The usage-count bounds
 * are nullable, so either end of the range can be left open.
 */
using System;
using System.Collections.Generic;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SparePartManagement.Tags
{
    public interface ITagRepository : IRepository<Tag, Guid>
    {
        Task<List<Tag>> GetListAsync(
            string? filterText = null,
            string? name = null,
            int? usageCountMin = null,
            int? usageCountMax = null,
            string sorting = null,
            int maxResultCount = int.MaxValue,
            int skipCount = 0,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes the same filters as GetListAsync but no sorting or paging, giving the total behind
        /// any one page.
        /// </summary>
        Task<long> GetCountAsync(
            string? filterText = null,
            string? name = null,
            int? usageCountMin = null,
            int? usageCountMax = null,
            CancellationToken cancellationToken = default);
    }
}
