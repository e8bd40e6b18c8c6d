/*
 * Selects jobs whose end time lies before a given moment while they are still Running or Auditing,
 * as an expression usable in repository queries.
 */
using System;
using System.Linq.Expressions;
using Volo.Abp.Specifications;

namespace Jalrinix.SparePartManagement.StoreCheckJobs
{
    public class StoreCheckJobExpiredSpecification : Specification<StoreCheckJob>
    {
        public DateTime Now { get; set; }

        public StoreCheckJobExpiredSpecification(
            DateTime now)
        {
            Now = now;
        }

        public override Expression<Func<StoreCheckJob, bool>> ToExpression()
        {
            // The comparison is strict, so a job ending exactly at Now is not yet expired.
            return entity => entity.DateEnd < Now && (entity.Status == StoreCheckJobStatus.Running || entity.Status == StoreCheckJobStatus.Auditing);
        }
    }
}
