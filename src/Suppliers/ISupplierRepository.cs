/*
 * Declares the query contract for Supplier entities on the ABP repository base. It adds a lookup
 * by id without change tracking, plus a filtered, sorted, paged list and a count that take the
 * same optional filters, so a page and its total can be fetched together.
 */
using System;
using System.Collections.Generic;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SparePartManagement.Suppliers
{
    public interface ISupplierRepository : IRepository<Supplier, Guid>
    {
        Task<Supplier> FindNoTrackingAsync(
            Guid id,
            CancellationToken cancellationToken = default);
      

        /// <summary>
        /// With the default skipCount of 0 and maxResultCount of int.MaxValue, every matching row
        /// is requested in one call.
        /// </summary>
        Task<List<Supplier>> GetListAsync(
            string? filterText = null,
            string? supplierName = null,
            string? supplierCode = null,
            string? supplierAddress = null,
            string? contacts = null,
            string? tel = null,
            string sorting = null,
            int maxResultCount = int.MaxValue,
            int skipCount = 0,
            CancellationToken cancellationToken = default);

        Task<long> GetCountAsync(
            string? filterText = null,
            string? supplierName = null,
            string? supplierCode = null,
            string? supplierAddress = null,
            string? contacts = null,
            string? tel = null,
            CancellationToken cancellationToken = default);
    }
}
