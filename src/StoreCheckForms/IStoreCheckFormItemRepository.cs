/*
 * Repository contract for check form items. The count and list queries share the same filters,
 * including the excludeChildren, formIsCompleted and onlyAbnormal flags, all defaulting to false.
 * The list adds paging and sorting, and GetChildrenAsync loads the items under one parent id.
 */
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SparePartManagement.StoreCheckForms;

public interface IStoreCheckFormItemRepository : IRepository<StoreCheckFormItem, Guid>
{
    /// <summary>
    /// Returns int, and takes the list's filters without paging or sorting.
    /// </summary>
    Task<int> GetCountAsync(Guid? formId = null, Guid? productCategoryId = null, DateTime? checkBegin = null,
        DateTime? checkEnd = null, bool excludeChildren = false,bool formIsCompleted = false,
        bool onlyAbnormal = false, CancellationToken cancellationToken = default);
    /// <summary>
    /// skipCount comes before maxResultCount here, the reverse of most other repositories in this
    /// module. Positional arguments must follow this order.
    /// </summary>
    Task<List<StoreCheckFormItem>> GetListAsync(Guid? formId = null, Guid? productCategoryId = null,
        DateTime? checkBegin = null,
        DateTime? checkEnd = null, bool excludeChildren = false,bool formIsCompleted = false,
        bool onlyAbnormal = false, int skipCount = 0,
        int maxResultCount = Int32.MaxValue, string? sorting = null, CancellationToken cancellationToken = default);

    Task<List<StoreCheckFormItem>> GetChildrenAsync(Guid parentId, CancellationToken cancellationToken = default);

}
