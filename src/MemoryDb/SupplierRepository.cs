/*
 * Serves supplier lookups from ABP's in-memory repository: an id lookup passed through Copy, and a
 * filtered list and count built from one shared ApplyFilter. Matching is substring matching done
 * in memory, so it is ordinal and case-sensitive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.Suppliers;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.MemoryDb;

namespace Jalrinix.SparePartManagement.MemoryDb
{
    public class SupplierRepository : MemoryDbRepository<Supplier, Guid>, ISupplierRepository, ITransientDependency
    {
        public virtual async Task<Supplier> FindNoTrackingAsync(Guid id, CancellationToken cancellationToken = default)
        {
            // FindAsync yields null for an unknown id. The result, null or not, goes straight to
            // Copy, and the caller gets whatever Copy returns.
            return Copy(await FindAsync(id, cancellationToken: cancellationToken));
        }

        public virtual async Task<List<Supplier>> GetListAsync(
            string? filterText = null,
            string? supplierName = null,
            string? supplierCode = null,
            string? supplierAddress = null,
            string? contacts = null,
            string? tel = null,
            string sorting = null,
            int maxResultCount = int.MaxValue,
            int skipCount = 0,
            CancellationToken cancellationToken = default)
        {
            var query = ApplyFilter(await GetQueryableAsync(), filterText, supplierName, supplierCode, supplierAddress, contacts, tel);
            // Without sorting text, suppliers are ordered by SupplierName. LINQ ordering is
            // stable, so suppliers with equal names keep the store's order.
            return query.OrderBy(string.IsNullOrWhiteSpace(sorting) ? nameof(Supplier.SupplierName) : sorting)
                .PageBy(skipCount, maxResultCount)
                .ToList();
        }

        public virtual async Task<long> GetCountAsync(
            string? filterText = null,
            string? supplierName = null,
            string? supplierCode = null,
            string? supplierAddress = null,
            string? contacts = null,
            string? tel = null,
            CancellationToken cancellationToken = default)
        {
            // Applies the same filter without paging, so it gives the full number of matches
            // whatever page is being shown.
            return ApplyFilter(await GetQueryableAsync(), filterText, supplierName, supplierCode, supplierAddress, contacts, tel).LongCount();
        }

        protected virtual IQueryable<Supplier> ApplyFilter(
            IQueryable<Supplier> query,
            string? filterText,
            string? supplierName,
            string? supplierCode,
            string? supplierAddress,
            string? contacts,
            string? tel)
        {
            // filterText is tried against name, code, address, contacts and tel, and a hit in any
            // one keeps the supplier; e.g. "0755" keeps a supplier whose Tel contains it. The
            // field filters are ANDed after it, and the null checks keep suppliers with missing
            // fields from reaching Contains.
            return query
                .WhereIf(!string.IsNullOrWhiteSpace(filterText), e => (e.SupplierName != null && e.SupplierName.Contains(filterText!))
                    || (e.SupplierCode != null && e.SupplierCode.Contains(filterText!))
                    || (e.SupplierAddress != null && e.SupplierAddress.Contains(filterText!))
                    || (e.Contacts != null && e.Contacts.Contains(filterText!))
                    || (e.Tel != null && e.Tel.Contains(filterText!)))
                .WhereIf(!string.IsNullOrWhiteSpace(supplierName), e => e.SupplierName != null && e.SupplierName.Contains(supplierName!))
                .WhereIf(!string.IsNullOrWhiteSpace(supplierCode), e => e.SupplierCode != null && e.SupplierCode.Contains(supplierCode!))
                .WhereIf(!string.IsNullOrWhiteSpace(supplierAddress), e => e.SupplierAddress != null && e.SupplierAddress.Contains(supplierAddress!))
                .WhereIf(!string.IsNullOrWhiteSpace(contacts), e => e.Contacts != null && e.Contacts.Contains(contacts!))
                .WhereIf(!string.IsNullOrWhiteSpace(tel), e => e.Tel != null && e.Tel.Contains(tel!));
        }
    }
}
