/*
 * Defines a tenant-scoped, fully audited manufacturer record with name, code, address, contact
 * person and phone. The parameterized constructor checks the name and field lengths, but the
 * public setters do not.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Volo.Abp;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.ProductFactories
{
    /// <summary>
    /// 产品厂家
    /// </summary>
    public class ProductFactory : FullAuditedAggregateRoot<Guid>, IMultiTenant
    {
        

        /// <summary>
        /// 租户ID
        /// </summary>
        public virtual Guid? TenantId { get; set; }

        /// <summary>
        /// 厂家名称
        /// </summary>
        public virtual string FactoryName { get; set; }

        /// <summary>
        /// 厂家编码
        /// </summary>
        public virtual string FactoryCode { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public virtual string Address { get; set; }

        /// <summary>
        /// 联系人
        /// </summary>
        public virtual string Contacts { get; set; }

        /// <summary>
        /// 联系电话
        /// </summary>
        public virtual string Tel { get; set; }

        /// <summary>
        /// Leaves every property at its default without any checks, so a factory built this way can
        /// have a null name.
        /// </summary>
        public ProductFactory()
        {
        }

        public ProductFactory(Guid id,string factoryName = null,string factoryCode = null,string address = null,string contacts = null,string tel = null)
        {
            Id = id;
            // factoryName defaults to null, but this check makes it required: omitting it throws
            // before any property other than Id is set.
            Check.NotNull(factoryName,nameof(factoryName));
            // ABP's Check.Length throws when a value exceeds the given maximum: 1024 characters
            // for the name, 512 for the code, 2048 for the address, 1024 for contacts and 255 for
            // the phone.
            Check.Length(factoryName,nameof(factoryName),1024);
            Check.Length(factoryCode,nameof(factoryCode),512);
            Check.Length(address,nameof(address),2048);
            Check.Length(contacts,nameof(contacts),1024);
            Check.Length(tel,nameof(tel),255);
            FactoryName = factoryName;
            FactoryCode = factoryCode;
            Address = address;
            Contacts = contacts;
            Tel = tel;
        }
    }
}
