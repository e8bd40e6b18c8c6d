/*
 * Holds a material request form aggregate: header data, item and attachment collections, links to
 * a workflow process and a business record, and a State that Audit, Cancel and CheckCompleted
 * move. SetState adds a local state-changed event carrying the old and new state before it assigns
 * the new one, so listeners can see each transition made through it. The constructors and Cancel
 * assign State directly, so those changes add no such event. Both constructors create empty Items
 * and Attachments collections, which AddAttachment, RemveAttachment and CheckCompleted query. The
 * mutating methods return the same instance so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Jalrinix.AbpFlowable.Flowables;
using Jalrinix.SparePartManagement.RequestFormItems;
using Volo.Abp;
using Volo.Abp.Auditing;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.RequestForms
{
    /// <summary>
    ///     领料单
    /// </summary>
    public class RequestForm : FullAuditedAggregateRoot<Guid>, IMultiTenant
    {
        /// <summary>
        ///     TenantId
        /// </summary>
        public virtual Guid? TenantId { get; set; }

        /// <summary>
        ///     标题
        /// </summary>
        public virtual string Title { get; set; }

        /// <summary>
        ///     申请人Id
        /// </summary>
        public virtual Guid RequestUserId { get; set; }

        /// <summary>
        ///     申请时间
        /// </summary>
        public virtual DateTime RequestDate { get; set; }

        /// <summary>
        ///     批次
        /// </summary>
        public virtual string Batch { get; set; }

        /// <summary>
        ///     是否自动完成
        /// </summary>
        public virtual bool IsAutoCompleted { get; set; }


        /// <summary>
        ///     流程实例Id
        /// </summary>
        public string ProcessInstanceId { get; private set; }


        /// <summary>
        /// 设置流程实例的与ID
        /// </summary>
        /// <param name="processInstanceId"></param>
        /// <returns></returns>
        public virtual RequestForm SetProcessInstanceId(string processInstanceId)
        {
            // This method is the only way to change ProcessInstanceId, whose setter is private. It
            // overwrites any earlier id without checking it, and it accepts null.
            this.ProcessInstanceId = processInstanceId;
            return this;
        }

        /// <summary>
        ///     申请人名称
        /// </summary>
        public virtual string RequestUserName { get; set; }

        /// <summary>
        ///     审批
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public virtual RequestForm Audit(ProcessInstanceResult result)
        {
            // An approved workflow result moves the form to Reviewed through SetState, so a
            // state-changed event is added.
            if (result == ProcessInstanceResult.Approved)
            {
                SetState(RequestFormState.Reviewed);
            }

            // Canceled, Rejected and Revoked all map to NoPass. Any other result value leaves
            // State unchanged and adds no event.
            if (result == ProcessInstanceResult.Canceled || result == ProcessInstanceResult.Rejected || result == ProcessInstanceResult.Revoked)
            {
                SetState(RequestFormState.NoPass);
            }
            return this;
        }

        /// <summary>
        ///     当前状态
        /// </summary>
        public virtual RequestFormState State { get; private set; }

        /// <summary>
        ///    设置领用单的状态
        /// </summary>
        /// <param name="state">领用单的状态</param>
        /// <returns></returns>
        public virtual RequestForm SetState(RequestFormState state)
        {
            // 写入发生状态变化的本地事件
            AddLocalEvent(new RequestFormStateChangedEventData(this)
            {
                NewState = state,
                OldState = State,
            });

            // State is assigned only after the event has captured it as OldState. Swapping the two
            // steps would make OldState equal NewState. No comparison is made, so setting the
            // current state again still adds an event whose old and new values match.
            State = state;
            return this;
        }

        /// <summary>
        ///     类型
        /// </summary>
        public virtual RequestFormType FormType { get; set; }

        /// <summary>
        /// 单号
        /// </summary>
        public virtual string Code { get; set; }


        /// <summary>
        ///     本单位Id
        /// </summary>
        public virtual Guid? RequestOrganizationUnitId { get; set; }

        /// <summary>
        ///     本单位名称
        /// </summary>
        public virtual string RequestOrganizationUnitName { get; set; }

        /// <summary>
        ///     地点
        /// </summary>
        public virtual string UserPlace { get; set; }

        /// <summary>
        ///     取消原因
        /// </summary>
        public virtual string CancelRemark { get; private set; }

        /// <summary>
        ///     码头号
        /// </summary>
        public virtual string DockNo { get; set; }

        /// <summary>
        ///     预计使用时间
        /// </summary>
        public virtual DateTime? PlanUseTime { get; set; }

        /// <summary>
        ///     备注
        /// </summary>
        public virtual string Remark { get; set; }

        /// <summary>
        ///     单据优先级
        /// </summary>
        public virtual RequestFormPriority Priority { get; set; }


        /// <summary>
        ///     领料单明细
        /// </summary>
        public virtual ICollection<RequestFormItem> Items { get; private set; }


        /// <summary>
        ///     业务类型
        /// </summary>
        public virtual RequestFormBusinessType BusinessType { get; private set; }

        /// <summary>
        ///     业务关联Id
        /// </summary>
        public virtual string BusinessKey { get; private set; }

        /// <summary>
        ///     业务关联名称
        /// </summary>
        public virtual string BusinessName { get; set; }
        /// <summary>
        ///     业务关联
        /// </summary>
        /// <param name="businessType"></param>
        /// <param name="businessKey"></param>
        /// <param name="businessName"></param>
        /// <returns></returns>
        public virtual RequestForm LinkBusiness(
            RequestFormBusinessType businessType,
            string businessKey,
            string businessName = null
        )
        {
            // All three values are overwritten together. businessName defaults to null, so a call
            // without a name clears any earlier BusinessName. A non-empty BusinessKey is what
            // makes RequestFormCreatedEventHandler request a business link when the form is saved.
            BusinessType = businessType;
            BusinessKey = businessKey;

            BusinessName = businessName;

            return this;
        }

        /// <summary>
        ///     附件集合
        /// </summary>
        public virtual ICollection<RequestFormAttachment> Attachments { get; private set; }

        /// <summary>
        ///     附件
        /// </summary>
        /// <param name="fileToken">fileToken</param>
        /// <param name="fileName">fileName</param>
        /// <param name="fileSize">fileSize</param>
        /// <param name="fileType">fileType</param>
        /// <returns></returns>
        public virtual RequestForm AddAttachment(
            string fileToken,
            string fileName = null,
            int fileSize = 0,
            string fileType = null
        )
        {
            // Duplicates are detected by FileToken alone, which matches the attachment key of
            // RequestFormId plus FileToken. A second add with an existing token is ignored, and
            // its name, size and type are not updated. The new attachment copies this.Id, so Id
            // must be set before attachments are added.
            if (!Attachments.Any(x => x.FileToken == fileToken))
            {
                Attachments.AddIfNotContains(new RequestFormAttachment(
                    this.Id,
                    fileToken,
                    fileName,
                    fileSize,
                    fileType
                ));
            }

            return this;
        }


        /// <summary>
        ///     附件删除
        /// </summary>
        /// <param name="fileToken"></param>
        /// <returns></returns>
        public virtual RequestForm RemveAttachment(string fileToken)
        {
            // Every attachment with that token is removed. An unknown token leaves the collection
            // unchanged.
            Attachments.RemoveAll(x => x.FileToken == fileToken);
            return this;
        }

        /// <summary>
        /// Leaves Id, Title and the other header values at their defaults and only creates the
        /// collections. Without them, Any, All and RemoveAll on Items or Attachments would hit
        /// null.
        /// </summary>
        public RequestForm()
        {
            Items = new Collection<RequestFormItem>();
            Attachments = new Collection<RequestFormAttachment>();
        }

        /// <summary>
        /// 领料单构造函数
        /// </summary>
        /// <param name="id">Id</param>
        /// <param name="title">标题</param>
        /// <param name="requestUserId">申请人Id</param>
        /// <param name="requestDate">申请人操作时间</param>
        /// <param name="requestUserName">申请人名称</param>
        /// <param name="state">状态</param>
        /// <param name="formType">领料单类型【手工、计划、定制】</param>
        /// <param name="requestOrganizationUnitId">本单位Id</param>
        /// <param name="requestOrganizationUnitName">本单位名称</param>
        /// <param name="userPlace">使用地点</param>
        /// <param name="cancelRemark">取消原因</param>
        /// <param name="dockNo">码头号</param>
        /// <param name="planUseTime">预计使用时间</param>
        /// <param name="remark">备注</param>
        public RequestForm(
            Guid id,
            string title,
            Guid requestUserId,
            DateTime requestDate,
            string requestUserName,
            RequestFormState state,
            RequestFormType formType,
            string code = null,
            Guid? requestOrganizationUnitId = default, 
            string requestOrganizationUnitName = null,
            string userPlace = null,
            string cancelRemark = null,
            string dockNo = null,
            DateTime? planUseTime = default,
            string remark = null)
        {
            Id = id;
            // Id is assigned before this check. A null title throws, while an empty string passes.
            Check.NotNull(title, nameof(title));
            Title = title;
            RequestUserId = requestUserId;
            RequestDate = requestDate;
            RequestUserName = requestUserName;
            // The initial state is set directly, so creating a form adds no state-changed event.
            State = state;
            FormType = formType;
            Code = code;
            RequestOrganizationUnitId = requestOrganizationUnitId;
            RequestOrganizationUnitName = requestOrganizationUnitName;
            UserPlace = userPlace;
            CancelRemark = cancelRemark;
            DockNo = dockNo;
            PlanUseTime = planUseTime;
            Remark = remark;
            Items = new Collection<RequestFormItem>();
            Attachments = new Collection<RequestFormAttachment>();
        }

        /// <summary>
        /// 取消申请
        /// </summary>
        /// <param name="remark">备注</param>
        /// <returns>领料单</returns>
        public virtual RequestForm Cancel(string remark)
        {
            // Only a Ready form can be cancelled. In any other state the call does nothing and the
            // remark is discarded. The direct assignment skips SetState, so no state-changed event
            // is added.
            if (this.State == RequestFormState.Ready)
            {
                this.State = RequestFormState.Cancelled;
                this.CancelRemark = remark;
            }

            return this;
        }


        /// <summary>
        ///     检测完成
        /// </summary>
        /// <returns></returns>
        public virtual RequestForm CheckCompleted()
        {
            // All returns true for an empty Items collection, so a form with no items is marked
            // Completed. Calling this again on a completed form adds another event whose old and
            // new states are both Completed.
            if (this.Items.All(x => x.Status == RequestFormItemStatus.AllCompleted))
            {
                SetState(RequestFormState.Completed);
            }

            return this;
        }
        /// <summary>
        /// 是否申请流程审批
        /// </summary>
        public bool IsApplyFlowApply { get; set; }

        /// <summary>
        /// 流程实例Id
        /// </summary>
        public string RquestFormFlowId { get; set; }

        /// <summary>
        /// 流程名称
        /// </summary>
        public string RquestFormFlowName { get; set; }

        /// <summary>
        /// 库房Id
        /// </summary>
        public Guid? RoomId { get; set; }

        /// <summary>
        /// Replaces Id after construction. Attachments added earlier keep the old value in
        /// RequestFormId, because AddAttachment copied Id when it created them.
        /// </summary>
        public void SetId(Guid id)
        {
            Id = id;
        }
    }
}
