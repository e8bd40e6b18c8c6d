/*
 * Domain service contract for direct scrapping: auditing a scrap record with a workflow result, an
 * acting user and a remark, creating a store form from a scrap id, and DirectPas by id.
 */
using Jalrinix.AbpFlowable.Flowables;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;

namespace Jalrinix.SparePartManagement.Scrap;

public interface IDirectScrapManager : IDomainService, ITransientDependency
{
    Task AuditAsync(Guid id, ProcessInstanceResult result, Guid? UserId, string? remark = null);
    Task CreateScrapStoreForm(Guid ScrapId);
    Task DirectPas(Guid id);
}
