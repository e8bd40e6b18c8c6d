/*
 * Defines a tenant-scoped, audited aggregate that stores a named layout as a JSON string, together
 * with the id of the room it belongs to.
 */
using JetBrains.Annotations;
using System;
using Volo.Abp;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.ThreeDHouse
{
    /// <summary>
    /// 仓库区设计布局
    /// </summary>
    public class ThreeDHouseAreaDesign : AuditedAggregateRoot<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }

        public virtual string Json { get; set; }

        public virtual string Name { get; set; }

        public virtual Guid RoomId { get; set; }

        protected ThreeDHouseAreaDesign()
        {
        }

        /// <summary>
        /// RoomId is not a constructor argument, so it stays Guid.Empty until it is assigned.
        /// </summary>
        public ThreeDHouseAreaDesign(
            Guid id,
            string json,
            string name,
            Guid? tenantId = null)
            : base(id)
        {
            TenantId = tenantId;
            Json = json;
            Name = name;
        }

    }
}
