/*
 * Domain service contract for request forms: batch numbers per form type, applying a workflow
 * audit result with an optional remark, and moving a form.
 */
using Jalrinix.AbpFlowable.Flowables;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;

namespace Jalrinix.SparePartManagement.RequestForms;

public interface IRequestFormManager : IDomainService, ITransientDependency
{
    Task<string> GetNextBatchAsync(RequestFormType formType);

    Task AuditAsync(Guid id, ProcessInstanceResult result, string? remark = null);

    Task MoveAsync(RequestForm entity);
}
