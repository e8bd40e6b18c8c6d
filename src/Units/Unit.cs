/*
 * Defines a fully audited unit entity with a name, an optional remark, an optional parent unit id
 * and an optional rate.
 */
using System;
using Volo.Abp.Domain.Entities.Auditing;

namespace Jalrinix.SparePartManagement.Units
{
    public class Unit : FullAuditedAggregateRoot<Guid>
    {
        public string UnitName { get; set; }

        public string? Remark { get; set; }

        public Guid? ParentUnitId { get; set; }

        public float? Rate { get; set; }
    }
}
