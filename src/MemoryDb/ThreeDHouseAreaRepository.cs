using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.ThreeDHouse;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.MemoryDb;

namespace Jalrinix.SparePartManagement.MemoryDb
{
    public class ThreeDHouseAreaRepository : MemoryDbRepository<ThreeDHouseArea, Guid>, IThreeDHouseAreaRepository, ITransientDependency
    {
        public virtual async Task<ThreeDHouseArea> FindByNoAsync(
            string no,
            bool includeDetails = true,
            CancellationToken cancellationToken = default)
        {
            var area = (await GetQueryableAsync()).FirstOrDefault(e => e.No == no);
            return includeDetails && area != null ? IncludeDetails(area) : area;
        }

        public override async Task<ThreeDHouseArea> FindAsync(Guid id, bool includeDetails = true, CancellationToken cancellationToken = default)
        {
            var area = await base.FindAsync(id, includeDetails, cancellationToken);
            return includeDetails && area != null ? IncludeDetails(area) : area;
        }

        /// <summary>
        /// The area is stored with its aisles, groups and bins; aisles and groups are aggregate roots
        /// that can also be saved through their own repositories, so those rows (by AreaId, StoreId)
        /// are added to the collections the way loading the navigations would.
        /// </summary>
        protected virtual ThreeDHouseArea IncludeDetails(ThreeDHouseArea area)
        {
            foreach (var store in Query<ThreeDHouseStore>().Where(s => s.AreaId == area.Id && area.Stores.All(x => x.Id != s.Id)).ToList())
            {
                area.Stores.Add(store);
            }

            foreach (var store in area.Stores)
            {
                foreach (var group in Query<ThreeDHouseGroup>().Where(g => g.StoreId == store.Id && store.Groups.All(x => x.Id != g.Id)).ToList())
                {
                    store.Groups.Add(group);
                }
            }

            return area;
        }
    }
}
