/*
 * Repository contract for check plans, with a list and a count that share filters on text, begin
 * date range, plan type and status.
 */
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SparePartManagement.StoreChecks;

public interface IStoreCheckPlanRepository : IRepository<StoreCheckPlan, Guid>
{
    /// <summary>
    /// Only this list takes sorting, paging and includeDetails, which defaults to false.
    /// </summary>
    Task<List<StoreCheckPlan>> GetListAsync(
        string? filterText = null,
        DateTime? dateBeginMin = null,
        DateTime? dateBeginMax = null,
        StoreCheckPlanType? planType = null,
        StoreCheckPlanStatus? status = null,
        string? sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        bool includeDetails = false, CancellationToken cancellationToken = default);

    Task<long> GetCountAsync(
        string? filterText = null,
        DateTime? dateBeginMin = null,
        DateTime? dateBeginMax = null,
        StoreCheckPlanType? planType = null,
        StoreCheckPlanStatus? status = null, 
        CancellationToken cancellationToken = default);
}
