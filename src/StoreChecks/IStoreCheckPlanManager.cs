/*
 * Domain service contract for the check plan lifecycle: create, update, publish and stop.
 * CreateAsync and UpdateAsync take the same schedule arguments in the same order. UpdateAsync adds
 * the plan id first and a concurrencyStamp last.
 */
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;

namespace Jalrinix.SparePartManagement.StoreChecks;

public interface IStoreCheckPlanManager : IDomainService, ITransientDependency
{
    /// <summary>
    /// cancellAllJob defaults to false.
    /// </summary>
    Task StopAsync(Guid id,bool cancellAllJob = false);

    Task PublishAsync(Guid planId);

    /// <summary>
    /// planType defaults to OneTime. cron and scheduleDisplay default to null and periodDay and
    /// periodHour to 0, so a one-time plan can omit them. dateEnd is nullable, while dateBegin is
    /// required.
    /// </summary>
    Task<StoreCheckPlan> CreateAsync(
        string name, 
        DateTime dateBegin, 
        DateTime? dateEnd,
        StoreCheckPlanType planType = StoreCheckPlanType.OneTime, 
        string? cron = null,
        string? scheduleDisplay = null,
        int periodDay = 0, 
        int periodHour = 0,
        List<Guid>? roomIds = null,
        bool auditCheckFormIsNecessary = false,
        string? workflowKey = null,
        string? description = null);

    /// <summary>
    /// concurrencyStamp is the value that ABP optimistic concurrency compares; it defaults to null.
    /// </summary>
    Task<StoreCheckPlan> UpdateAsync(Guid id,
        string name, 
        DateTime dateBegin, 
        DateTime? dateEnd,
        StoreCheckPlanType planType = StoreCheckPlanType.OneTime, 
        string? cron = null,
        string? scheduleDisplay = null,
        int periodDay = 0, 
        int periodHour = 0,
        List<Guid>? roomIds = null,
        bool auditCheckFormIsNecessary = false,
        string? workflowKey = null,
        string? description = null,
        string? concurrencyStamp =null);
}
