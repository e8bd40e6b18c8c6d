/*
 * Adds queries keyed by the pair of string keys to the standard BusinessLink repository: a single
 * lookup, a count, and a paged list whose default page size is int.MaxValue, so leaving it out
 * asks for every match.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Data;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SparePartManagement.BusinessLinking
{
    public interface IBusinessLinkRepository : IRepository<BusinessLink, Guid>
    {
        Task<BusinessLink> FindAsync(
                    string entityId,
                    string businessId,
            CancellationToken cancellationToken = default);

        Task<int> GetCountAsync(
           string entityId, string businessId, CancellationToken cancellationToken = default);

        Task<List<BusinessLink>> GetListAsync(
                    string entityId, string businessId,
            string sorting = null, int skipCount = 0, int maxResultCount = int.MaxValue, CancellationToken cancellationToken = default);

    }
}
