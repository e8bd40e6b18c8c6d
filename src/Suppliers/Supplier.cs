/*
 * Supplier aggregate with a tenant id and the audit and soft-delete fields of its ABP base class;
 * the full constructor checks the name and lengths, while the parameterless constructor and the
 * public setters skip those checks.
 */
using System;
using Volo.Abp;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.Suppliers
{
    /// <summary>
    /// 供应商
    /// </summary>
    public class Supplier : FullAuditedAggregateRoot<Guid>, IMultiTenant
    {
        public virtual Guid? TenantId { get; set; }
        public virtual string SupplierName { get; set; }
        public virtual string SupplierCode { get; set; }
        public virtual string SupplierAddress { get; set; }
        public virtual string Contacts { get; set; }
        public virtual string Tel { get; set; }

        public Supplier()
        {

        }

        /// <summary>
        /// Despite its null default, supplierName must be non-null or ArgumentNullException is
        /// thrown; name and code are capped at 200 characters and address at 1000, while contacts
        /// and tel are not checked.
        /// </summary>
        public Supplier(
            Guid id, string supplierName = null, string supplierCode = null, 
            string supplierAddress = null, string contacts = null, string tel = null)
        {
            Id = id;

            SupplierName = Check.NotNull(supplierName, nameof(supplierName));
            Check.Length(supplierName, nameof(supplierName), 200);
            Check.Length(supplierCode, nameof(supplierCode), 200);
            Check.Length(supplierAddress, nameof(supplierAddress), 1000);

            SupplierName = supplierName;
            SupplierCode = supplierCode;
            SupplierAddress = supplierAddress;
            Contacts = contacts;
            Tel = tel;
        }
    }
}
