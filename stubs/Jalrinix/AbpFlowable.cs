// Stand-in for the Jalrinix.AbpFlowable package (a workflow server's client), which no registry serves: only the members this module calls.
using Volo.Abp.Modularity;

namespace Jalrinix.AbpFlowable
{
    public class AbpFlowableDomainModule : AbpModule
    {
    }
}

namespace Jalrinix.AbpFlowable.Flowables
{
    /// <summary>
    /// How a workflow instance ended. Pass is another name for Approved, so one approval reads as
    /// approved under either name.
    /// </summary>
    public enum ProcessInstanceResult
    {
        Approved = 1,
        Rejected,
        Canceled,
        Revoked,
        Refused,
        Pass = Approved
    }

    /// <summary>
    /// Approval state of a record; the default value means it is still in approval.
    /// </summary>
    public enum FlowStatus
    {
        Auditing = 0,
        Pass,
        NotPass
    }
}
