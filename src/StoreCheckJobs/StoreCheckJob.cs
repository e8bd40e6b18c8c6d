/*
 * Models one run of a stock-check plan against one store room, as a multi-tenant aggregate holding
 * the plan and room ids, the time window, a status and an optional title. The parameterised
 * constructor sets every field except Status and CancelRemark, so a new job starts with the enum's
 * default status. Cancel is the only way in the class to write CancelRemark, and it moves Status
 * to Cancel only from Running.
 */
using System;
using Jalrinix.SparePartManagement.StoreChecks;
using Jalrinix.SparePartManagement.StoreRooms;
using Volo.Abp;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.StoreCheckJobs
{
    /// <summary>
    /// 盘点任务，盘点任务是计划的具体执行实例，针对计划<see cref="StoreCheckPlan"/>的某一个盘点库房记录开展的执行
    /// </summary>
    public class StoreCheckJob : FullAuditedAggregateRoot<Guid>, IMultiTenant
    {
        /// <summary>
        /// 本次盘点题目，采取约定标题，在产生实例时候根据规则生成此名称，主要用于当前若允许创建审批单，此题目用于关联审批主题之用
        /// </summary>
        public string Title { get; private set; }
        /// <summary>
        /// 租户Id
        /// </summary>
        public virtual Guid? TenantId { get; set; }
        /// <summary>
        /// 关联盘点计划
        /// </summary>
        public virtual Guid PlanId { get; set; }
        /// <summary>
        /// 关联的盘点计划
        /// </summary>
        public StoreCheckPlan Plan { get; set; }
        /// <summary>
        /// 关联库房
        /// </summary>
        public virtual Guid RoomId { get; set; }
        /// <summary>
        /// 关联盘点库房
        /// </summary>
        public StoreRoom Room { get; set; }
        /// <summary>
        /// 任务时间起始时间
        /// </summary>
        public virtual DateTime DateBegin { get; set; }
        /// <summary>
        /// 任务截止时间
        /// </summary>
        public virtual DateTime DateEnd { get; set; }
        /// <summary>
        /// 当前盘点状态
        /// </summary>
        public virtual StoreCheckJobStatus Status { get; set; }
        /// <summary>
        /// 如果盘点单作废撤销之后，此处保持任务作废理由
        /// </summary>
        public string CancelRemark { get; private set; }
        /// <summary>
        /// Writes the remark whatever the status, but switches Status only when the job is Running;
        /// a Completed job, for example, keeps Completed yet still gets the remark. Returns the
        /// same instance so the call can be chained.
        /// </summary>
        public virtual StoreCheckJob Cancel(string remark)
        {
            if (Status == StoreCheckJobStatus.Running)
            {
                Status = StoreCheckJobStatus.Cancel;
            }
            CancelRemark = remark;
            return this;
        }

        public StoreCheckJob()
        {

        }

        /// <summary>
        /// Title stays null when not passed; jobs made by StoreCheckPlanManager get one built by
        /// StoreCheckJobHelper.GenerateTitle.
        /// </summary>
        public StoreCheckJob(
            Guid id,
            Guid planId,
            Guid roomId,
            DateTime dateBegin,
            DateTime dateEnd,
            string title = null,
            Guid? tenantId = null
            )
        {
            Id = id;
            PlanId = planId;
            RoomId = roomId;
            DateBegin = dateBegin;
            DateEnd = dateEnd;
            TenantId = tenantId;
            Title = title;
        }
    }
}
