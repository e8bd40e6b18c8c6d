/*
 * Models a whole-item cabinet with a code, description, optional dimensions, an optional storeroom
 * area and a set of products suggested for taking from it. Both constructors create an empty
 * Suggests collection, so the collection is never null on a new or materialized instance. Suggests
 * acts as a set keyed by product: AddSuggest ignores a product already present, and RemoveSuggest
 * drops every entry for a product.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using JetBrains.Annotations;
using Volo.Abp;
using Volo.Abp.Domain.Entities.Auditing;

namespace Jalrinix.SparePartManagement.StoreBoxes
{
    /// <summary>
    /// 整件柜
    /// </summary>
    public class StoreBox : FullAuditedAggregateRoot<Guid>, Volo.Abp.MultiTenancy.IMultiTenant
    {
        private StoreBox()
        {
            Suggests = new Collection<StoreBoxSuggest>();
        }

        public StoreBox(Guid id, [NotNull] string code, string description = null, decimal? width = null, decimal? height = null, decimal? length = null, Guid? tenantId = null)
            : base(id)
        {
            // Check.NotNullOrWhiteSpace throws for a null, empty or whitespace code, so no box can
            // be constructed without one.
            Code = Check.NotNullOrWhiteSpace(code, nameof(code));
            Description = description;
            Width = width;
            Height = height;
            Length = length;
            Suggests = new Collection<StoreBoxSuggest>();
            TenantId = tenantId;
        }

        public Guid? TenantId { get; set; }

        /// <summary>
        /// 整件柜编号
        /// </summary>
        [StringLength(128)]
        public string Code { get; private set; }

        /// <summary>
        /// 整件柜编号
        /// </summary>
        public virtual StoreBox SetCode(string code)
        {
            // Unlike the constructor, this applies no check. A plain assignment also does not
            // enforce the StringLength(128) attribute.
            Code = code;
            return this;
        }

        /// <summary>
        /// 描述
        /// </summary>
        [StringLength(2048)]
        public string Description { get; set; }

        /// <summary>
        /// 宽
        /// </summary>
        public decimal? Width { get; set; }

        /// <summary>
        /// 高
        /// </summary>
        public decimal? Height { get; set; }

        /// <summary>
        /// 长度
        /// </summary>
        public decimal? Length { get; set; }

        /// <summary>
        /// 库区
        /// </summary>
        public Guid? StoreRoomAreaId { get; private set; }

        /// <summary>
        /// 库区
        /// </summary>
        public virtual StoreBox SetStoreRoomAreaId(Guid storeRoomAreaId)
        {
            // The parameter is not nullable, so this method can change the area but cannot clear
            // it.
            StoreRoomAreaId = storeRoomAreaId;
            return this;
        }

        /// <summary>
        /// 建议领用的备件商品
        /// </summary>
        public virtual ICollection<StoreBoxSuggest> Suggests { get; private set; }

        /// <summary>
        /// 移除建议的物品
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public virtual StoreBox RemoveSuggest(Guid productId)
        {
            // Removing a product that is not present leaves the collection unchanged.
            Suggests.RemoveAll(x => x.ProductId == productId);
            return this;
        }

        public virtual StoreBox AddSuggest(Guid productId)
        {
            // Each new entry takes StoreBoxId from this box's Id. Calling again with the same
            // product adds nothing.
            if (!Suggests.Any(x => x.ProductId == productId))
                Suggests.Add(new StoreBoxSuggest { ProductId = productId, StoreBoxId = Id });
            return this;
        }
    }
}
