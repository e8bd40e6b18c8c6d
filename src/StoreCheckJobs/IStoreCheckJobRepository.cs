/*
 * Repository contract for check jobs. List and count share the filters: plan, room, begin and end
 * dates as Min/Max pairs, status and an expired flag. Only the list adds sorting, paging and
 * includeDetails, which defaults to false.
 */
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SparePartManagement.StoreCheckJobs;

public interface IStoreCheckJobRepository : IRepository<StoreCheckJob, Guid>
{
    /// <summary>
    /// expired is a bool?, so null, true and false are three separate arguments.
    /// </summary>
    Task<List<StoreCheckJob>> GetListAsync(
        string? filterText = null,
        Guid? planId = null,
        Guid? roomId = null,
        DateTime? dateBeginMin = null,
        DateTime? dateBeginMax = null,
        DateTime? dateEndMin = null,
        DateTime? dateEndMax = null,
        StoreCheckJobStatus? status = null,
        bool? expired = null,
        string? sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        bool includeDetails = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the list's filters in the same order, without sorting, paging or includeDetails.
    /// </summary>
    Task<long> GetCountAsync(
        string? filterText = null,
        Guid? planId = null,
        Guid? roomId = null,
        DateTime? dateBeginMin = null,
        DateTime? dateBeginMax = null,
        DateTime? dateEndMin = null,
        DateTime? dateEndMax = null,
        StoreCheckJobStatus? status = null,
        bool? expired = null, 
        CancellationToken cancellationToken = default);
}
