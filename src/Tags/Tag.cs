/*
 * Tag aggregate holding a name and a usage count, tenant-scoped and audited through its ABP base
 * class.
 */
using System;
using Volo.Abp;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.Tags
{
    /// <summary>
    /// 标签
    /// </summary>
    public class Tag : FullAuditedAggregateRoot<Guid>, IMultiTenant
    {
        public virtual Guid? TenantId { get; set; }
        public virtual string Name { get; set; }
        public virtual int UsageCount { get; set; }
        public Tag()
        {

        }

        /// <summary>
        /// Name is required despite its null default and capped at 450 characters; usageCount is
        /// stored as given, with no range check.
        /// </summary>
        public Tag(Guid id, int usageCount, string name = null)
        {
            Id = id;

            Name = Check.NotNull(name, nameof(name));
            Check.Length(name, nameof(name), 450);

            UsageCount = usageCount;
        }
    }
}
