/*
 * Repository contract for request forms, extending the generic Guid-keyed ABP repository.
 * GetListAsync and GetCountAsync take an identical filter list in identical order, so one set of
 * arguments serves a page and its total. Only the list adds sorting, paging and includeDetails.
 * GetCountByCreationTimeAsync counts forms against a single timestamp.
 */
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SparePartManagement.RequestForms;

public interface IRequestFormRepository : IRepository<RequestForm, Guid>
{
    /// <summary>
    /// Returns int, while GetCountAsync returns long.
    /// </summary>
    Task<int> GetCountByCreationTimeAsync(
        DateTime time,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Dates are filtered as Min/Max pairs for requestDate and planUseTime. includeDetails defaults
    /// to false, so child data is asked for only when the caller sets it.
    /// </summary>
    Task<List<RequestForm>> GetListAsync(
        string? filterText = null,
        string? title = null,
        Guid? roomId = null,
        Guid? requestUserId = null,
        DateTime? requestDateMin = null,
        DateTime? requestDateMax = null,
        string? requestUserName = null,
        RequestFormState? state = null,
        Guid? toRoomId = null,
        RequestFormType? formType = null,
        string? code = null,
        Guid? requestOrganizationUnitId = null,
        string? requestOrganizationUnitName = null,
        string? userPlace = null,
        string? cancelRemark = null,
        string? dockNo = null,
        DateTime? planUseTimeMin = null,
        DateTime? planUseTimeMax = null,
        string? remark = null,
        Guid[] ids = null,
        Guid? userId = null,
        RequestFormBusinessType? businessType = null,
        string? businessKey = null, 
        string? sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        bool includeDetails = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Keeps the parameter order of GetListAsync up to businessKey, so the two calls can be written
    /// side by side with the same arguments.
    /// </summary>
    Task<long> GetCountAsync(
        string? filterText = null,
        string? title = null,
        Guid? roomId = null,
        Guid? requestUserId = null,
        DateTime? requestDateMin = null,
        DateTime? requestDateMax = null,
        string? requestUserName = null,
        RequestFormState? state = null,
        Guid? toRoomId = null,
        RequestFormType? formType = null,
        string? code = null,
        Guid? requestOrganizationUnitId = null,
        string? requestOrganizationUnitName = null,
        string? userPlace = null,
        string? cancelRemark = null,
        string? dockNo = null,
        DateTime? planUseTimeMin = null,
        DateTime? planUseTimeMax = null,
        string? remark = null,
        Guid[] ids = null,
        Guid? userId = null,
        RequestFormBusinessType? businessType = null,
        string? businessKey = null, 
        CancellationToken cancellationToken = default);
}
