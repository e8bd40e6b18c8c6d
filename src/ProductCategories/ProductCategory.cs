/*
 * A product category node in a tree, linked to its parent by ParentId. For searching it keeps
 * DisplayName, the full path of names joined with SpiltChar. The constructor sets DisplayName to
 * the name alone, and ProductCategoryManager replaces it with the parent's path when creating or
 * updating.
 */
using System;
using System.Collections.Generic;
using Jalrinix.Abp.Trees;
using Jalrinix.SparePartManagement.StoreRooms;
using Volo.Abp;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.ProductCategories
{
    public class ProductCategory : FullAuditedAggregateRoot<Guid>, IMultiTenant, ITree<ProductCategory>
    {
        /// <summary>
        /// Separator placed between the parent's DisplayName and this name, as in "Tools/Drills".
        /// </summary>
        public const string SpiltChar = "/";

        public virtual string CategoryCode { get; set; }
        public virtual string Remark { get; set; }
        public virtual string OtherName { get; set; }
        public virtual Guid? TenantId { get; set; }
        public virtual string Name { set; get; }
        public virtual string Description { set; get; }

        /// <summary>
        /// Nullable; ProductCategoryManager.UpdateAsync leaves it unchanged when given null.
        /// </summary>
        public virtual bool? IsMustReturned { set; get; }

        public string Code { get; set; }

        public int Level { get; set; }

        public Guid? ParentId { get; set; }

        public ProductCategory Parent { get; set; }

        public ICollection<ProductCategory> Children { get; set; }

        /// <summary>
        /// 用于搜索产品，包含层次关系的全部名称
        /// </summary>
        public string DisplayName { set; get; }

        /// <summary>
        /// Defaults to BIZ both here and in the constructor parameter.
        /// </summary>
        public ProductCategoryEnum CategoryType { get; set; } = ProductCategoryEnum.BIZ;

        public ProductCategory()
        {

        }
        /// <summary>
        /// Throws unless name is not null and at most 1024 characters and description is at most
        /// 2048 characters. Code, Level, Children and ChildrenCount are not set here.
        /// </summary>
        public ProductCategory(Guid id, string name, string mCategoryCode, string mRemark, string mOtherName,
            Guid? parentId = null, string description = null, bool? isMustReturned = null,
            ProductCategoryEnum categoryType = ProductCategoryEnum.BIZ)
        {
            Id = id;
            Check.NotNull(name, nameof(name));
            Check.Length(name, nameof(name), 1024);
            Check.Length(description, nameof(description), 2048);

            Name = name;
            CategoryCode = mCategoryCode;
            Remark = mRemark;
            OtherName = mOtherName;
            DisplayName = name;
            Description = description;
            IsMustReturned = isMustReturned;
            ParentId = parentId;
            CategoryType = categoryType;
        }

        public virtual void SetDisplayName(string displayName)
        {
            DisplayName = displayName;
        }

        public int ChildrenCount { set; get; }
    }
}
