using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.ThreeDHouse;
using Volo.Abp;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Auditing;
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
            return WithDetails((await GetQueryableAsync()).FirstOrDefault(e => e.No == no), includeDetails);
        }

        /// <summary>
        /// The area is stored with its aisles, groups and bins; aisles and groups are aggregate roots
        /// that can also be saved through their own repositories, so those rows (by AreaId, StoreId)
        /// are added to the collections, and those deleted since are left out, the way loading the
        /// navigations would.
        /// </summary>
        protected override ThreeDHouseArea IncludeDetails(ThreeDHouseArea area)
        {
            var deletedStoreIds = GetDeletedIds<ThreeDHouseStore>();
            foreach (var store in area.Stores.Where(s => deletedStoreIds.Contains(s.Id)).ToList())
            {
                area.Stores.Remove(store);
            }

            foreach (var store in Query<ThreeDHouseStore>().Where(s => s.AreaId == area.Id && area.Stores.All(x => x.Id != s.Id)).ToList())
            {
                area.Stores.Add(store);
            }

            var deletedGroupIds = GetDeletedIds<ThreeDHouseGroup>();
            foreach (var store in area.Stores)
            {
                foreach (var group in store.Groups.Where(g => deletedGroupIds.Contains(g.Id)).ToList())
                {
                    store.Groups.Remove(group);
                }

                foreach (var group in Query<ThreeDHouseGroup>().Where(g => g.StoreId == store.Id && store.Groups.All(x => x.Id != g.Id)).ToList())
                {
                    store.Groups.Add(group);
                }
            }

            return area;
        }

        private HashSet<Guid> GetDeletedIds<T>() where T : FullAuditedAggregateRoot<Guid>
        {
            using (LazyServiceProvider.LazyGetRequiredService<IDataFilter>().Disable<ISoftDelete>())
            {
                return Query<T>().Where(e => e.IsDeleted).Select(e => e.Id).ToHashSet();
            }
        }
    }
}
