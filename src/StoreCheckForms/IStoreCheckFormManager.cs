/*
 * Domain service contract for check forms. It covers batch numbers, building a form object,
 * creating and updating from an entity, auditing with a user and workflow result, creating forms
 * from a check job, and creating forms per room from a template form.
 */
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;
using Jalrinix.AbpFlowable.Flowables;
using Jalrinix.SparePartManagement.StoreCheckJobs;

namespace Jalrinix.SparePartManagement.StoreCheckForms;

public interface IStoreCheckFormManager : IDomainService, ITransientDependency
{
    Task<string> GetNextBatchAsync();
     /// <summary>
     /// Returns the form directly rather than a Task, unlike CreateAsync. isDraft defaults to true;
     /// planId, jobId and the check dates default to null.
     /// </summary>
     StoreCheckForm Create(Guid roomId,Guid userId,string userName,Guid? planId=null,Guid? jobId=null,bool isDraft=true, string? remark = null,string? title=null
        ,DateTime? checkBegin=null,DateTime? checkEnd=null);

    Task<StoreCheckForm> CreateAsync(StoreCheckForm entity);

    Task<StoreCheckForm> UpdateAsync(StoreCheckForm entity);

    Task AuditAsync(Guid id,Guid userId, ProcessInstanceResult result, string? remark = null);
    /// <summary>
    /// There are two overloads: this one takes the job id, and the next takes a StoreCheckJob
    /// instance.
    /// </summary>
    Task<StoreCheckForm> CreateByJobAsync(Guid jobId);

    Task<StoreCheckForm> CreateByJobAsync(StoreCheckJob job);
    
    Task<List<StoreCheckForm>> CreateCheckFormsByRoomAsync(Guid roomId, StoreCheckForm storeCheckForm);
}
