/*
 * Queries product factories held in memory. List and count share ApplyFilter, so totals match the
 * pages; FindNoTrackingAsync passes the factory found by id, or null when none exists, through
 * Copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.ProductFactories;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.MemoryDb;

namespace Jalrinix.SparePartManagement.MemoryDb
{
    public class ProductFactoryRepository : MemoryDbRepository<ProductFactory, Guid>, IProductFactoryRepository, ITransientDependency
    {
        public virtual async Task<ProductFactory> FindNoTrackingAsync(Guid id, CancellationToken cancellationToken = default)
        {
            return Copy(await FindAsync(id, cancellationToken: cancellationToken));
        }

        public virtual async Task<List<ProductFactory>> GetListAsync(
            string filterText = null,
            string factoryName = null,
            string factoryCode = null,
            string address = null,
            string contacts = null,
            string tel = null,
            string sorting = null,
            int maxResultCount = int.MaxValue,
            int skipCount = 0,
            CancellationToken cancellationToken = default)
        {
            var query = ApplyFilter(await GetQueryableAsync(), filterText, factoryName, factoryCode, address, contacts, tel);
            // Factories are listed by FactoryName unless a Dynamic LINQ sorting is given; PageBy
            // then skips skipCount and takes at most maxResultCount.
            return query.OrderBy(string.IsNullOrWhiteSpace(sorting) ? nameof(ProductFactory.FactoryName) : sorting)
                .PageBy(skipCount, maxResultCount)
                .ToList();
        }

        public virtual async Task<long> GetCountAsync(
            string filterText = null,
            string factoryName = null,
            string factoryCode = null,
            string address = null,
            string contacts = null,
            string tel = null,
            CancellationToken cancellationToken = default)
        {
            // Uses the same filters as GetListAsync without paging, so it is the total across all
            // pages.
            return ApplyFilter(await GetQueryableAsync(), filterText, factoryName, factoryCode, address, contacts, tel).LongCount();
        }

        protected virtual IQueryable<ProductFactory> ApplyFilter(
            IQueryable<ProductFactory> query,
            string filterText,
            string factoryName,
            string factoryCode,
            string address,
            string contacts,
            string tel)
        {
            // filterText is an any-field search: a factory passes if its name, code, address,
            // contacts or phone contains the text. Each specific argument then requires its own
            // field to contain its text, and all active conditions must hold. Null fields never
            // match, and blank arguments are ignored. Matching is case-sensitive, so "abc" does
            // not find "ABC".
            return query
                .WhereIf(!string.IsNullOrWhiteSpace(filterText), e => (e.FactoryName != null && e.FactoryName.Contains(filterText))
                    || (e.FactoryCode != null && e.FactoryCode.Contains(filterText))
                    || (e.Address != null && e.Address.Contains(filterText))
                    || (e.Contacts != null && e.Contacts.Contains(filterText))
                    || (e.Tel != null && e.Tel.Contains(filterText)))
                .WhereIf(!string.IsNullOrWhiteSpace(factoryName), e => e.FactoryName != null && e.FactoryName.Contains(factoryName))
                .WhereIf(!string.IsNullOrWhiteSpace(factoryCode), e => e.FactoryCode != null && e.FactoryCode.Contains(factoryCode))
                .WhereIf(!string.IsNullOrWhiteSpace(address), e => e.Address != null && e.Address.Contains(address))
                .WhereIf(!string.IsNullOrWhiteSpace(contacts), e => e.Contacts != null && e.Contacts.Contains(contacts))
                .WhereIf(!string.IsNullOrWhiteSpace(tel), e => e.Tel != null && e.Tel.Contains(tel));
        }
    }
}
