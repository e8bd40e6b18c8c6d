/*
 * Repository contract for check forms. It offers lookups by job and by batch, list and count
 * queries sharing one filter list, and product queries on a single form. FindByBatch may return
 * null and includes details by default, whereas GetListAsync does not. GetProductCountAsync and
 * GetProductsAsync pair up for paging the products of one form.
 */
using Jalrinix.SparePartManagement.Products;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SparePartManagement.StoreCheckForms;

public interface IStoreCheckFormRepository : IRepository<StoreCheckForm, Guid>
{
    /// <summary>
    /// Takes only a job id and applies no paging.
    /// </summary>
    Task<List<StoreCheckForm>> GetListByJobIdAsync(Guid jobId, CancellationToken cancellationToken = default);

    /// <summary>
    /// includeDetails defaults to true, the opposite of GetListAsync.
    /// </summary>
    Task<StoreCheckForm?> FindByBatch(string batch, bool includeDetails = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// ids takes a list of form ids; status is nullable, so null is a distinct argument from any
    /// status value.
    /// </summary>
    Task<List<StoreCheckForm>> GetListAsync(
        string? filterText = null,
        Guid? roomId = null,
        Guid? planId = null,
        Guid? jobId = null,
        Guid? userId = null,
        string? userName = null,
        StoreCheckFormStatus? status = null,
        List<Guid>? ids = null,
        string? sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        bool includeDetails = false, CancellationToken cancellationToken = default);

    Task<long> GetCountAsync(
        string? filterText = null,
        Guid? roomId = null,
        Guid? planId = null,
        Guid? jobId = null,
        Guid? userId = null,
        string? userName = null,
        StoreCheckFormStatus? status = null,
        List<Guid>? ids = null,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Returns int, while GetCountAsync returns long.
    /// </summary>
    Task<int> GetProductCountAsync(
        Guid formId,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// skipCount comes before maxResultCount here, unlike GetListAsync above, so positional calls
    /// must follow this order.
    /// </summary>
    Task<List<StoreCheckFormProduct>> GetProductsAsync(
        Guid formId,
        string? sorting = null,
        int skipCount = 0,
        int maxResultCount = int.MaxValue,
        CancellationToken cancellationToken = default);
}
