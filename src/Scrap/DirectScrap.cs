/*
 * Records a direct scrap request that goes through an approval workflow, keeping the process
 * instance id, workflow link, requesting department, auditor and a FlowStatus. Audit maps a
 * workflow result onto that status: Approved becomes Pass, while Canceled, Rejected and Refused
 * become NotPass. Any other result leaves the status as it was. Audit returns the same instance so
 * calls can be chained.
 */
using System;
using Jalrinix.AbpFlowable.Flowables;
using Volo.Abp.Domain.Entities.Auditing;

namespace Jalrinix.SparePartManagement.Scrap
{
    /// <summary>
    /// 直接报废记录
    /// </summary>
    public class DirectScrap : FullAuditedAggregateRoot<Guid>, Volo.Abp.MultiTenancy.IMultiTenant
    {
        private DirectScrap()
        {


        }
        public Guid? ReturnInStoreFormId { get; set; }


        public DirectScrap(Guid id)
        : base(id)
        {
        }

        /// <summary>
        /// 流程状态
        /// </summary>
        public FlowStatus FlowStatus { get; set; }

        public Guid? WorkFlowId { get; set; }

        public string ProcessInstanceId { get; set; }

        public Guid? TenantId { get; set; }

        /// <summary>
        /// 报废人部门
        /// </summary>
        public Guid? RequestOrganizationUnitId { get; set; }


        public string Title { get; set; }
        public void SetProcessInstanceId(string processInstanceId)
        {
            ProcessInstanceId = processInstanceId;
        }
        public void SetState(FlowStatus pass)
        {
            FlowStatus = pass;
        }
        public Guid? AuditedUserId { get; set; }
        public DirectScrap Audit(ProcessInstanceResult result)
        {
            if (result == ProcessInstanceResult.Approved) SetState(FlowStatus.Pass);

            if (result == ProcessInstanceResult.Canceled || result == ProcessInstanceResult.Rejected || result == ProcessInstanceResult.Refused) SetState(FlowStatus.NotPass);

            return this;
        }
    }
}
