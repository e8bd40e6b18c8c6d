/*
 * Domain service contract for check jobs: creating one for a plan, room and date range with an
 * optional title and tenant, cancelling by plan or one job with a remark, and completing by id.
 */
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;

namespace Jalrinix.SparePartManagement.StoreCheckJobs;

public interface IStoreCheckJobManager : IDomainService, ITransientDependency
{
    Task<StoreCheckJob> CreateAsync(Guid planId, Guid roomId, DateTime dateBegin,DateTime dateEnd,string? title=null,Guid? tenantId=null);

    Task CancelByPlanAsync(Guid planId);
    
    Task CancelAsync(StoreCheckJob job, string remark);

    Task CompletAsync(Guid id);
}
