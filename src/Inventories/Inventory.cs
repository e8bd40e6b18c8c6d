/*
 * One inventory movement of a product: an operation type, a quantity, the batch it belongs to, and
 * who made it and when. Cancel undoes a record by marking it invalid and stamping the user and
 * time. IsCanBeCanceled limits this to stock-in and out-of-stock operations.
 */
using System;
using Volo.Abp;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.Inventories
{
    public class Inventory : FullAuditedAggregateRoot<Guid>, IMultiTenant
    {
        public virtual Guid? TenantId { get; set; }
        /// <summary>
        /// /关联产品Id
        /// </summary>
        public virtual Guid ProductId { set; get; }

        /// <summary>
        /// 表示出库、入库、功能完好StatusTypes
        /// </summary>
        public virtual InventoryOperate OperateType { get; set; }

        /// <summary>
        /// 库存的数量
        /// </summary>
        public virtual decimal Num { get; set; }

        /// <summary>
        /// /批次，一次出库对应的批次，一次入库也有对应的批次， 批次相同可以进行回流
        /// </summary>
        public virtual string Batch { get; set; }

        /// <summary>
        /// 是否是异常
        /// </summary>
        public virtual bool IsAccounOf { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        public virtual string OperatorName { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        public virtual Guid OperatorId { get; set; }

        /// <summary>
        /// 操作时间 ，一个批次只会有一个时间
        /// </summary>
        public virtual DateTime OperationTime { set; get; }
      
        /// <summary>
        /// 是否已经作废
        /// </summary>
        public bool IsInvalid { get; private set; }
        /// <summary>
        /// 作废操作人
        /// </summary>
        public Guid? CancelUserId { get; private set; }
        /// <summary>
        /// 作废时间
        /// </summary>
        public DateTime? CancelDate { get; private set; }

        /// <summary>
        /// Returns the same instance so calls can be chained, as Cancel does.
        /// </summary>
        public virtual Inventory SetIsInvalid(bool isInvalid)
        {
            IsInvalid = isInvalid;
            return this;
        }

        /// <summary>
        /// Sets the cancel user and time, then flags the record invalid; calling it again
        /// overwrites the earlier user and time.
        /// </summary>
        public virtual Inventory Cancel(Guid userId, DateTime dateTime)
        { 
            CancelUserId = userId;
            CancelDate = dateTime;
            SetIsInvalid(true);
            return this;
        }

        /// <summary>
        /// True only for INSTORE and OUT_OF_STOCK; every other operation, including the INVENTORY
        /// balance records that InventoryManager writes, can't be cancelled.
        /// </summary>
        public virtual bool IsCanBeCanceled()
        {
            return OperateType == InventoryOperate.INSTORE || OperateType == InventoryOperate.OUT_OF_STOCK;  
        }


        /// <summary>
        /// Public parameterless constructor leaves every field at its default and runs no checks.
        /// </summary>
        public Inventory() { }

        /// <summary>
        /// Validates before assigning: batch must not be null and operatorName may be at most 64
        /// characters, otherwise an exception is thrown. IsInvalid starts false and the cancel
        /// fields start null.
        /// </summary>
        public Inventory(Guid id, Guid productId, InventoryOperate operateType, decimal num, string batch,
            bool isAccounOf, string operatorName, Guid operatorId, DateTime operationTime, Guid? tenantId = null)
        {
            Id = id;

            Check.NotNull(batch, nameof(batch));
            Check.Length(operatorName, nameof(operatorName), 64);
            ProductId = productId;
            OperateType = operateType;
            Num = num;
            Batch = batch;
            IsAccounOf = isAccounOf;
            OperatorName = operatorName;
            OperatorId = operatorId;
            OperationTime = operationTime;
            TenantId = tenantId;
        }

    }

}
