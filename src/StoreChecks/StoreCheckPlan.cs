/*
 * Multi-tenant aggregate describing a stock-check plan: its schedule (a Cron expression or a
 * single run), time window, per-job duration, approval options and the rooms it covers as
 * StoreCheckPlanItem rows. The constructor checks field lengths and, for OnTime plans, requires a
 * cron and a non-zero period, then starts the plan in Pendding with an empty item list. Status can
 * be changed only through SetStatus, which queues a StoreCheckPlanStatusChangedEventData local
 * event with the old and new values. JobId is kept as text that GetJobId reads as a Guid.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Volo.Abp;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.StoreChecks
{
    /// <summary>
    /// 盘点计划
    /// </summary>
    public class StoreCheckPlan : FullAuditedAggregateRoot<Guid>, IMultiTenant
    {
        /// <summary>
        /// 租户Id
        /// </summary>
        public virtual Guid? TenantId { get; set; }
        /// <summary>
        /// 计划名称
        /// </summary>
        public virtual string Name { get; set; }
        /// <summary>
        /// Cron表达式，具体参数参考Hd.AbpExtensions.Quartz.SchedulerBaseSettings
        /// </summary>
        public virtual string Cron { get; set; }
        /// <summary>
        /// 当出于后台自动生成Cron时，此时应该储存计划类型的中文，此字段仅仅用于界面更改计划时显示
        /// </summary>
        public virtual string ScheduleDisplay { get; set; }
        /// <summary>
        /// 开始时间，如果是<see cref="StoreCheckPlanType.Single"/>类型则为任务截焦时间，如果是<see cref="StoreCheckPlanType.OnTime"/>则为计划开始时间
        /// </summary>
        public virtual DateTime DateBegin { get; set; }
        /// <summary>
        /// 计划结束时间
        /// </summary>
        public virtual DateTime? DateEnd { get; set; }
        /// <summary>
        /// 单次盘点任务持续时间，配合<see cref="StoreCheckPlanType.OnTime"/>计划类型作为截止时间配合<see cref="StoreCheckJob.DateEnd"/>
        /// </summary>
        public virtual int PeriodDay { get; set; }
        /// <summary>
        /// 单次盘点任务持续小时，配合<see cref="StoreCheckPlanType.OnTime"/>计划类型作为截止时间配合<see cref="StoreCheckJob.DateEnd"/>
        /// </summary>
        public virtual int PeriodHour { get; set; }
        /// <summary>
        /// 计划描述信息
        /// </summary>
        public virtual string Description { get; set; }
        /// <summary>
        /// JobId
        /// </summary>
        public virtual string JobId { get; set; }
        /// <summary>
        /// 获得定时任务唯一标识
        /// </summary>
        /// <returns></returns>
        [CanBeNull]
        public virtual Guid? GetJobId()
        {
            try
            {
                // A null, empty or whitespace JobId yields null, and so does text that is not a
                // Guid, since TryParse reports failure instead of throwing.
                if (JobId.IsNullOrWhiteSpace())
                {
                    return null;
                }
                if (Guid.TryParse(JobId, out Guid Id))
                {
                    return Id;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// 计划类型，具体参考<see cref="StoreCheckPlanType"/>
        /// </summary>
        public virtual StoreCheckPlanType PlanType { get; set; }
        /// <summary>
        /// 计划状态，表示当前计划在启停发方面的状态，具体参数参考<see cref="StoreCheckPlanStatus"/>
        /// </summary>
        public virtual StoreCheckPlanStatus Status { get; private set; }
        /// <summary>
        /// 表示是否需要审批确认 属于强制性审批，那么盘点计划上面绑定的所有库房无论是在审批通过后生成还是在计划设置完成后自动生成审核单都需要审批确认
        /// </summary>
        public virtual bool AuditCheckFormIsNecessary { set; get; }
        /// <summary>
        /// 如果属于强制性审批或者绑定盘点计划的库房需要强制审批，那么关联审批流程的Key
        /// </summary>
        public virtual string WorkflowKey { set; get; }
        /// <summary>
        /// The event is built before Status changes so OldStatus holds the previous value; it is
        /// queued even when the new status equals the old one.
        /// </summary>
        public virtual StoreCheckPlan SetStatus(StoreCheckPlanStatus status)
        {
            AddLocalEvent(new StoreCheckPlanStatusChangedEventData { Entity = this, NewStatus = status, OldStatus = Status });
            Status = status;
            return this;
        }

        public virtual ICollection<StoreCheckPlanItem> Items { get; private set; }
        /// <summary>
        /// Adding a room that is already bound is a no-op, so each room appears once. The new item
        /// takes the plan's current Id, and Items must already exist, which both constructors
        /// ensure.
        /// </summary>
        public virtual StoreCheckPlan AddItem(Guid roomId)
        {
            if (!Items.Any(x => x.RoomId == roomId))
            {
                Items.Add(new StoreCheckPlanItem { PlanId = Id, RoomId = roomId });
            }
            return this;
        }

        /// <summary>
        /// Only creates the empty Items collection so AddItem works; Status keeps the enum default
        /// rather than Pendding.
        /// </summary>
        public StoreCheckPlan()
        {
            Items = new Collection<StoreCheckPlanItem>();
        }

        public StoreCheckPlan(
            Guid id,
            [NotNull] string name,
            DateTime dateBegin,
            DateTime? dateEnd,
            StoreCheckPlanType planType = StoreCheckPlanType.OnTime,
            [CanBeNull] string cron = null,
            [CanBeNull] string scheduleDisplay = null,
            int periodDay = 0,
            int periodHour = 0,
            string description = null,
            bool auditCheckFormIsNecessary = false,
            [CanBeNull] string workflowKey = null,
            Guid? tenantId = null
            )
        {
            Id = id;
            // Name is required; longer than 512 characters for name, 36 for cron or 2048 for
            // description throws.
            Check.NotNull(name, nameof(name));
            Check.Length(name, nameof(name), 512);
            Check.Length(cron, nameof(cron), 36);
            Check.Length(description, nameof(description), 2048);
            Name = name;

            Cron = cron;
            ScheduleDisplay = scheduleDisplay;
            PlanType = planType;
            // The check is == 0, so negative periods pass here; for example periodDay -1 with
            // periodHour 0 is accepted by the constructor but rejected by
            // StoreCheckPlanManager.CheckPeriodicPlan.
            if (planType == StoreCheckPlanType.OnTime)
            {
                Cron = Check.NotNullOrEmpty(cron, nameof(cron));
                if (periodDay == 0 && periodHour == 0)
                {
                    throw new AbpException("周期性计划必须指定单次执行周期");
                }
            }
            PeriodDay = periodDay;
            PeriodHour = periodHour;
            DateBegin = dateBegin;
            DateEnd = dateEnd;
            Description = description;
            // Set directly rather than through SetStatus, so creating a plan queues no
            // status-changed event.
            Status = StoreCheckPlanStatus.Pendding;
            AuditCheckFormIsNecessary = auditCheckFormIsNecessary;
            WorkflowKey = workflowKey;
            TenantId = tenantId;
            Items = new Collection<StoreCheckPlanItem>();
        }
    }
}
