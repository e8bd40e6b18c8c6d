/*
 * Adds a lookup of ThreeDHouseArea by its no string to the ABP repository. includeDetails defaults
 * to true unless a caller passes false.
 */
using System;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SparePartManagement.ThreeDHouse
{
    public interface IThreeDHouseAreaRepository : IRepository<ThreeDHouseArea, Guid>
    {
        Task<ThreeDHouseArea> FindByNoAsync(
            string no,
            bool includeDetails = true,
            CancellationToken cancellationToken = default);
    }
}
