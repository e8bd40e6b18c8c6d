/*
 * Models a store check form as a multi-tenant aggregate root that links a room, an optional plan
 * and job, and a user to three owned collections: counted items, users and product entries. Status
 * changes only through SetStatus or Audit. SetStatus queues a StoreCheckFormStatusChangedEventData
 * whenever the value really changes. Product entries are handled by product id, and the Add,
 * Check, Cancel and Delete methods ignore unknown ids. AbnormalCount is a stored figure that
 * callers fill through SetAbnormalCount; nothing here keeps it in step with Items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Jalrinix.AbpFlowable.Flowables;
using Jalrinix.SparePartManagement.StoreCheckJobs;
using Jalrinix.SparePartManagement.StoreChecks;
using Jalrinix.SparePartManagement.StoreRooms;
using JetBrains.Annotations;
using Volo.Abp;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.StoreCheckForms
{
    public class StoreCheckForm : FullAuditedAggregateRoot<Guid>, IMultiTenant
    {
        public virtual Guid? TenantId { get; set; }
        public virtual Guid? RoomId { get; set; }

        public StoreRoom Room { get; set; }
        public virtual Guid? PlanId { get; set; }
        public StoreCheckPlan Plan { get; set; }
        public virtual Guid? JobId { get; set; }
        public StoreCheckJob Job { get; set; }
        public virtual Guid UserId { get; set; }
        public virtual string UserName { get; set; }
        public virtual string Remark { get; set; }

        public virtual string Batch { get; set; }

        public virtual string Title { get; set; }

        public virtual DateTime? CheckBegin { get; set; }

        public virtual DateTime? CheckEnd { get; set; }

        /// <summary>
        /// The private setter means that after construction the value moves only through SetStatus,
        /// so every later change goes through the event check there.
        /// </summary>
        [NotNull]
        public virtual StoreCheckFormStatus Status { get; private set; }

        public string ProcessInstanceId { get; private set; }

        /// <summary>
        /// The status argument is assigned directly, so creating a form never raises a
        /// status-changed event. The default start status is 审批中.
        /// </summary>
        public StoreCheckForm(
            Guid id,
            Guid roomId,
            Guid userId,
            [CanBeNull] string userName = null,
            Guid? planId = null,
            Guid? jobId = null,
            StoreCheckFormStatus status = StoreCheckFormStatus.审批中,
            [CanBeNull] string remark = null,
            [CanBeNull] string title = null,
            DateTime? checkBegin = null,
            DateTime? checkEnd = null
        )
        {
            Id = id;
            // Throws when userName is longer than 512 characters, before any field is set.
            Check.Length(userName, nameof(userName), 512);
            RoomId = roomId;
            UserId = userId;
            UserName = userName;
            PlanId = planId;
            JobId = jobId;
            Remark = remark;
            Status = status;
            Title = title;
            CheckBegin = checkBegin;
            CheckEnd = checkEnd;
            // Both constructors create the three collections, so a new instance never exposes null
            // navigation collections.
            Items = new Collection<StoreCheckFormItem>();
            Users = new Collection<StoreCheckFormUser>();
            Products = new Collection<StoreCheckFormProduct>();
        }


        /// <summary>
        /// Pass maps to 已审批 and every other result maps to 不通过. Both go through SetStatus so the
        /// change event is raised, and the same instance is returned for chaining.
        /// </summary>
        public virtual StoreCheckForm Audit(ProcessInstanceResult result)
        {
            switch (result)
            {
                case ProcessInstanceResult.Pass:
                    SetStatus(StoreCheckFormStatus.已审批);
                    break;
                default: // Reject,Cancel,Abort
                    SetStatus(StoreCheckFormStatus.不通过);
                    break;
            }

            return this;
        }

        /// <summary>
        /// True only for 已审批, 不通过 and 已取消; 待提交 and 审批中 return false.
        /// </summary>
        public virtual bool IsCompleted()
        {
            return Status == StoreCheckFormStatus.已审批 ||
                   Status == StoreCheckFormStatus.不通过 ||
                   Status == StoreCheckFormStatus.已取消;
        }

        public virtual StoreCheckForm SetStatus(StoreCheckFormStatus status)
        {
            // Comparing before assigning means that setting the current status again adds no
            // event. OldStatus is read before the field is overwritten.
            if (Status != status)
            {
                AddLocalEvent(new StoreCheckFormStatusChangedEventData
                {
                    OldStatus = Status,
                    NewStatus = status,
                    Entity = this
                });
            }

            Status = status;
            return this;
        }

        public virtual StoreCheckForm SetProcessInstanceId(string processInstanceId)
        {
            ProcessInstanceId = processInstanceId;

            return this;
        }


        public virtual ICollection<StoreCheckFormProduct> Products { get; private set; }
        /// <summary>
        /// Unknown product ids and already checked entries are left alone; a pending or canceled
        /// entry is set to -1.
        /// </summary>
        public virtual void CancelProduct([NotNull] Guid productId)
        {
            var item = Products.FirstOrDefault(x => x.ProductId == productId);
            if (item != null && !item.IsChecked)
            {
                item.Cancel();
            }
        }

        public virtual void DeleteProduct([NotNull] Guid productId)
        {
            var item = Products.FirstOrDefault(x => x.ProductId == productId);
            if (item != null && !item.IsChecked)
            {
                Products.RemoveAll(x => x.ProductId == productId);
            }
        }

        /// <summary>
        /// Marks the entry checked whatever its current state, including a canceled one; unknown
        /// ids do nothing.
        /// </summary>
        public virtual void CheckProduct([NotNull] Guid productId)
        {
            var item = Products.FirstOrDefault(x => x.ProductId == productId);
            if (item != null)
            {
                item.Check();
            }
        }

        public virtual void AddProduct([NotNull] Guid productId, int sort = 0)
        {
            // Duplicate product ids are ignored, so a second call with a different sort keeps the
            // first sort. The new entry takes the form's current Id as FormId.
            if (!Products.Any(x => x.ProductId == productId))
            {
                Products.Add(
                    new StoreCheckFormProduct(Id, productId, sort)
                );
            }
        }


        public virtual ICollection<StoreCheckFormItem> Items { get; private set; }
        public virtual ICollection<StoreCheckFormUser> Users { get; private set; }


        public virtual decimal AbnormalCount { get; private set; }

        /// <summary>
        /// Sums the signed differences NewNum − BeforeNum over items that have a NewNum. For
        /// example, 10→12 gives +2 and 5→3 gives −2, so the total is 0 because gains and losses
        /// cancel.
        /// </summary>
        public virtual decimal GetAbnormalCountFromItems()
        {
            return Items.Where(x => x.NewNum != null && x.NewNum != x.BeforeNum).Select(x => x.NewNum.Value - x.BeforeNum).Sum();
        }

        /// <summary>
        /// Stores the value as given; it is not recomputed when Items change.
        /// </summary>
        public virtual void SetAbnormalCount(decimal abnormalCount)
        {
            AbnormalCount = abnormalCount;
        }

        /// <summary>
        /// Sets no Id or status and only prepares the collections.
        /// </summary>
        public StoreCheckForm()
        {
            /* This constructor is for deserialization / ORM purpose */
            Items = new Collection<StoreCheckFormItem>();
            Users = new Collection<StoreCheckFormUser>();
            Products = new Collection<StoreCheckFormProduct>();
        }
    }
}
