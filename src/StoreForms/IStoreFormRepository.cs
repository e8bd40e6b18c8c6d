/*
 * Repository contract for store forms. It offers the most recent form, a room check, per-product
 * queries that return forms with product snapshots, filtered list and count queries, and
 * item-level usage data. Most queries come in pairs: a list with sorting and paging, and a count
 * with the same filters, so a page and its total use one argument set. GetItemListAsync returns
 * one tuple holding two lists: product store data and forms with their items.
 */
using Jalrinix.SparePartManagement.Products;
using Jalrinix.SparePartManagement.StoreForms.Models;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SparePartManagement.StoreForms;

public interface IStoreFormRepository : IRepository<StoreForm, Guid>
{
    /// <summary>
    /// May return null. includeDetails defaults to true here, unlike the list queries.
    /// </summary>
    Task<StoreForm?> GetLastOrNullAsync(bool includeDetails = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// 判断出入库是否包含指定科室的数据
    /// </summary>
    /// <param name="roomId"></param>
    /// <returns></returns>
    Task<bool> HasRoomIdAsync(Guid roomId);

    /// <summary>
    /// 通过物资，时间段获取出入库列表
    /// </summary>
    /// <param name="productId"></param>
    /// <param name="begin"></param>
    /// <param name="end"></param>
    /// <param name="roomId"></param>
    /// <param name="containsInvalid">是否包含无效单据</param>
    /// <param name="sorting"></param>
    /// <param name="skipCount"></param>
    /// <param name="maxResultCount"></param>
    /// <param name="includeDetails"></param>
    /// <returns></returns>
    Task<List<StoreFormWithProductSnapshoot>> GetListByProductAsync(
        Guid? productId,
        DateTime? begin,
        DateTime? end,
        Guid? roomId = null,
        bool containsInvalid = false,
        string? sorting = null,
        int skipCount = 0,
        int maxResultCount = int.MaxValue,
        bool includeDetails = false);

    /// <summary>
    /// Takes the filters of GetListByProductAsync, includeDetails among them, but no sorting or
    /// paging. containsInvalid defaults to false, as in the list.
    /// </summary>
    Task<int> GetCountByProductAsync(
        Guid? productId,
        DateTime? begin,
        DateTime? end,
        Guid? roomId = null,
        bool containsInvalid = false,
        bool includeDetails = false);

    /// <summary>
    /// formType is an array, so several form types can be passed in one call. isInvalid is a plain
    /// bool defaulting to false, while isReturned, isNeedReturn and isReturnedMaterial are
    /// nullable.
    /// </summary>
    Task<List<StoreForm>> GetListAsync(
        string? filterText = null,
        string? batch = null,
        Guid? requestFormId = null,
        StoreFormType[]? formType = null,
        Guid? operatorId = null,
        DateTime? operationTimeMin = null,
        DateTime? operationTimeMax = null,
        Guid? roomId = null,
        Guid? organizationUnitId = null,
        bool? isReturned = null,
        bool? isNeedReturn = null,
        bool? isReturnedMaterial = null,
        Guid? creatorId = null,
        string? assetCode = null,
        Guid? deviceId = null,
        bool isInvalid = false,
        string? sorting = null,
        int maxResultCount = int.MaxValue,
        int skipCount = 0,
        bool includeDetails = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// Mirrors the filters of GetListAsync in the same order, ending at isInvalid.
    /// </summary>
    Task<long> GetCountAsync(
        string? filterText = null,
        string? batch = null,
        Guid? requestFormId = null,
        StoreFormType[]? formType = null,
        Guid? operatorId = null,
        DateTime? operationTimeMin = null,
        DateTime? operationTimeMax = null,
        Guid? roomId = null,
        Guid? organizationUnitId = null,
        bool? isReturned = null,
        bool? isNeedReturn = null,
        bool? isReturnedMaterial = null,
        Guid? creatorId = null,
        string? assetCode = null,
        Guid? deviceId = null,
        bool isInvalid = false, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// 获取物资使用明细列表
    /// </summary>
    /// <returns></returns>
    Task<(List<ProductStoreData>,List<StoreFormWithItemModel>)> GetItemListAsync(
        Guid? productId = null,
        Guid? roomId = null,
        Guid? roomAreaId = null,
        DateTime? storeFromOperationBeginTime = null,
        DateTime? storeFromOperationEndTime = null,
        string? sorting =null,
        int skipCount=0,
        int maxResultCount=Int32.MaxValue);
    /// <summary>
    /// 获取物资使用明细条数
    /// </summary>
    /// <returns></returns>
    Task<int> GetItemCountAsync(
        Guid? productId = null,
        Guid? roomId = null,
        Guid? roomAreaId = null,
        DateTime? storeFromOperationBeginTime = null,
        DateTime? storeFromOperationEndTime = null);
}
