/*
 * Domain service that creates, finds-or-creates and updates suppliers through the supplier
 * repository; new entities get generated ids and go through the Supplier constructor, so its
 * checks run on creation.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using Volo.Abp.Uow;

namespace Jalrinix.SparePartManagement.Suppliers
{
    /// <summary>
    /// 供应商管理器
    /// </summary>
    public class SupplierManager : DomainService
    {
        private readonly ISupplierRepository _supplierRepository;

        public SupplierManager(ISupplierRepository supplierRepository)
        {
            _supplierRepository = supplierRepository;
        }

        /// <summary>
        /// Matches on the exact SupplierName; when none matches, it creates a supplier with only
        /// the name set and every other field left null.
        /// </summary>
        public async Task<Supplier> CreareIfNotContainesAsync(string name)
        {
            var supplier = await _supplierRepository.FirstOrDefaultAsync(x => x.SupplierName == name).ConfigureAwait(false);
            if (supplier == null)
            {
                supplier = await CreateAsync(name).ConfigureAwait(false);
            }
            return supplier;
        }

        [UnitOfWork]
        public async Task<Supplier> CreateAsync(
            string supplierName, string supplierCode = null, 
            string supplierAddress = null, string contacts = null, string tel = null)
        {
            var supplier = new Supplier(GuidGenerator.Create(), supplierName, supplierCode, supplierAddress, contacts, tel);
            // Passing true asks the repository to save at once, so the returned supplier is
            // already persisted within this unit of work.
            return await _supplierRepository.InsertAsync(supplier, true).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns null when no supplier has the id; otherwise every field is overwritten, so an
        /// omitted argument stores null instead of keeping the old value, and no length checks run
        /// here.
        /// </summary>
        public async Task<Supplier> UpdateAsync(
            Guid id, string supplierName = null, string supplierCode = null,
            string supplierAddress = null, string contacts = null, string tel = null)
        {
            var query = (await _supplierRepository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.Id == id);
            Supplier supplier = await AsyncExecuter.FirstOrDefaultAsync(query).ConfigureAwait(false);
            if (supplier == null)
            {
                return null;
            }
            supplier.SupplierName = supplierName;
            supplier.SupplierCode = supplierCode;
            supplier.SupplierAddress = supplierAddress;
            supplier.Contacts = contacts;
            supplier.Tel = tel;

            return await _supplierRepository.UpdateAsync(supplier).ConfigureAwait(false);
        }
    }
}
