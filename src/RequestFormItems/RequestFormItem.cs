/*
 * One line of a request form. It records which product and how many, the source room and SKU, and
 * for moves the target room and shelf. CompletedNum changes only through AddCompletedNum. Status
 * is recomputed from it only when UpdateStatusByCompletedNum is called, so the count is added
 * first and the status refreshed after.
 */
using Jalrinix.SparePartManagement.Products;
using Jalrinix.SparePartManagement.RequestForms;
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Jalrinix.SparePartManagement.StoreRooms;
using Jalrinix.SparePartManagement.Suppliers;
using JetBrains.Annotations;
using System;
using Volo.Abp;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.RequestFormItems
{
    public class RequestFormItem : Entity<Guid>
    {

        public virtual Guid RequestFormId { get; set; }

        [NotNull]
        public virtual Guid? RoomId { get; set; }
        public StoreRoom Room { get; set; }
        public virtual Guid? ProductSkuId { get; set; }

        public virtual decimal Num { get; set; }

        public virtual string Remark { get; set; }
        public Guid ProductId { get; set; }
        public decimal Price { get; set; }
        [IgnoreMultiTenancy]
        public virtual Product Product { get; set; }
        public virtual Guid? ToRoomId { get; set; }
        public StoreRoom ToRoom { get; set; }

        public virtual Guid? ToShelfId { get; set; }
        public StoreRoomArea ToRoomArea { get; set; }

        /// <summary>
        /// Stored on the item itself. RequestFormItemNeedReturnSpecification filters on this value,
        /// not on the product's.
        /// </summary>
        public virtual bool? IsMustReturned { get; set; }
        public virtual decimal CompletedNum { get; private set; }
        public virtual RequestFormItem AddCompletedNum(decimal completedNum)
        {
            // Adds without bounds, so completing 6 and then 7 against Num 10 gives 13.
            CompletedNum = CompletedNum + completedNum;
            return this;
        }
        public virtual RequestFormItemStatus Status { get; set; }
        public virtual RequestFormItem UpdateStatusByCompletedNum()
        { 
            // With Num 10: 0 gives None, 4 gives Part, and 10 or 13 gives Full. Any nonzero count
            // below Num gives Part.
            if(CompletedNum == decimal.Zero)
            {
                Status= RequestFormItemStatus.None;
                return this;
            }
            if (CompletedNum < Num)
            {
                Status = RequestFormItemStatus.Part;
                return this;
            }
            if(CompletedNum>= Num)
            {
                Status = RequestFormItemStatus.Full;
                return this;
            }
            return this;
        }
        public virtual RequestFormItem SetStatus(RequestFormItemStatus status)
        {
            Status = status;
            return this;
        }
        public RequestFormItem()
        {

        }
        /// <summary>
        /// CompletedNum and Status keep their defaults: zero and the enum's default value. Product,
        /// the room navigations and IsMustReturned are not set here.
        /// </summary>
        public RequestFormItem(Guid id, Guid productId, Guid requestFormId, Guid? roomId, Guid? productSkuId, Guid? toRoomId, Guid? toShelfId,decimal num, decimal price = 0, string remark = null,string? assetCodes=null) : base(id)
        {
            RequestFormId = requestFormId;
            ProductSkuId = productSkuId;
            Num = num;
            Remark = remark;
            ProductId = productId;
            RoomId = roomId;
            ToRoomId = toRoomId;
            ToShelfId = toShelfId;
            Price = price;
            AssetCodes = assetCodes;
        }
        public string? AssetCodes { get; set; }
        /// <summary>
        /// Changed only through SetParentId. Calling it with no argument clears the parent.
        /// </summary>
        public virtual Guid? ParentId { get; private set; }

        public virtual void SetParentId(Guid? parentId = null)
        {
            ParentId = parentId;
        }
    }
}
