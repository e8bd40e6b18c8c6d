using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;

namespace Jalrinix.SparePartManagement.StoreForms;

/// <summary>
/// Both CreateAsync flags default to false, so callers must opt in to insert or to move on to the
/// next node.
/// </summary>
public interface IStoreFormManager : IDomainService, ITransientDependency
{
    /// <summary>
    /// Returns a string batch number.
    /// </summary>
    Task<string> NextBatchAsync();

    /// <summary>
    /// 出入库
    /// </summary>
    /// <param name="entity"></param>
    /// <param name="requestFormIsCompleted">出入库单是否自动出入库到下个物流节点</param>
    /// <param name="insert">是否入库</param>
    /// <returns></returns>
    Task<StoreForm> CreateAsync(StoreForm entity,bool requestFormIsCompleted=false,bool insert=false);

    /// <summary>
    /// 取消出入库单
    /// </summary>
    /// <param name="formId"></param>
    /// <param name="userId"></param>
    /// <returns></returns>
    Task<StoreForm> CancelAsync(Guid formId, Guid userId);

}
