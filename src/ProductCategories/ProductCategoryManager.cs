/*
 * Domain rules for product categories. Creating and updating rebuild the stored DisplayName path
 * from the parent. CheckDeletionAsync refuses deletion while anything still points at the
 * category, but it deletes nothing itself. Both create and update read the parent with details
 * through FindAsync. A missing parent is not an error; the category's path is then just its own
 * name.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Volo.Abp;
using Volo.Abp.Domain.Services;
using Volo.Abp.EventBus;
using Volo.Abp.Threading;
using Volo.Abp.Uow;
using Volo.Abp.Domain.Repositories;
using System.Linq.Expressions;

using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using Jalrinix.SparePartManagement.Products;
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Jalrinix.SparePartManagement.StoreRooms;

namespace Jalrinix.SparePartManagement.ProductCategories
{
    public class ProductCategoryManager : DomainService, IProductCategoryManager
    {
        private readonly IProductCategoryRepository _productCategoryRepository;
        private readonly IProductRepository _productRepository;
        private readonly IStoreRoomAreaRepository _roomAreaRepository;

        public ProductCategoryManager(IProductCategoryRepository productCategoryRepository,
            IProductRepository productRepository,
            IStoreRoomAreaRepository storeRoomAreaRepository)
        {
            _productCategoryRepository = productCategoryRepository;
            _productRepository = productRepository;
            _roomAreaRepository = storeRoomAreaRepository;
        }

        /// <summary>
        /// Throws the same BusinessException code, SparePartManagement:00016, in three cases
        /// checked in order: the category has child categories, a product uses it, or a store room
        /// area lists it among its categories. It returns normally when none of these apply.
        /// </summary>
        public async Task CheckDeletionAsync(Guid id)
        {
            if (await _productCategoryRepository.AnyAsync(x => x.ParentId.HasValue && x.ParentId.Value == id).ConfigureAwait(false))
            {
                throw new BusinessException("SparePartManagement:00016");
            }

            if (await _productRepository.AnyAsync(x => x.ProductCategoryId.HasValue && x.ProductCategoryId.Value == id).ConfigureAwait(false))
            {
                throw new BusinessException("SparePartManagement:00016");
            }
            if (await _roomAreaRepository.AnyAsync(x => x.ProductCategories.Select(c => c.ProductCategoryId).Contains(id)).ConfigureAwait(false))
            {
                throw new BusinessException("SparePartManagement:00016");
            }
        }

        /// <summary>
        /// With a parent whose DisplayName is "Hardware/Cooling" and the name "Fan", the stored
        /// DisplayName becomes "Hardware/Cooling/Fan". With no parentId, or a parentId that is not
        /// found, it is just "Fan". The insert is not saved at once.
        /// </summary>
        public async Task<ProductCategory> CreateAsync(string name, string CategoryCode, string Remark, string OtherName,
            Guid? parentId = null, string description = null, bool? isMustReturned = null,
            ProductCategoryEnum category = ProductCategoryEnum.BIZ)
        {
            var display = name;
            var productCategory = new ProductCategory(GuidGenerator.Create(), name, CategoryCode, Remark, OtherName, parentId, description, isMustReturned, category);

            if (parentId.HasValue)
            {
                var parent = await _productCategoryRepository.FindAsync(parentId.Value, true).ConfigureAwait(false);
                if (parent != null)
                {
                    display = $"{parent.DisplayName}{ProductCategory.SpiltChar}{display}";
                }
            }
            productCategory.SetDisplayName(display);

            return await _productCategoryRepository.InsertAsync(productCategory).ConfigureAwait(false);
        }

        /// <summary>
        /// Replaces every field with the arguments, so omitted optional ones such as description or
        /// mCategoryCode become null and categoryEnum goes back to BIZ. Only isMustReturned is kept
        /// when null. Throws EntityNotFoundException when id does not exist.
        /// </summary>
        public async Task<ProductCategory> UpdateAsync(
            Guid id,
            string name,
            Guid? parentId = null,
            string description = null,
            bool? isMustReturned = null,
            string concurrencyStamp = null,
            string mCategoryCode = null,
            string mRemark = null,
            string mOtherName = null,
            ProductCategoryEnum categoryEnum = ProductCategoryEnum.BIZ)
        {
            var queryable = (await _productCategoryRepository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.Id == id);

            var productCategory = await AsyncExecuter.FirstOrDefaultAsync(queryable).ConfigureAwait(false)
                ?? throw new EntityNotFoundException(typeof(ProductCategory), id);
            productCategory.ParentId = parentId;
            productCategory.Name = name;
            productCategory.Description = description;
            productCategory.CategoryCode = mCategoryCode;
            productCategory.Remark = mRemark;
            productCategory.OtherName = mOtherName;
            productCategory.CategoryType = categoryEnum;

            if (isMustReturned.HasValue)
            {
                productCategory.IsMustReturned = isMustReturned;
            }

            // Rebuilt from the new parent the same way as in CreateAsync. Only this category's
            // DisplayName is recomputed; the stored paths of its children keep the old name.
            var display = name;
            if (parentId.HasValue)
            {
                var parent = await _productCategoryRepository.FindAsync(parentId.Value, true).ConfigureAwait(false);
                if (parent != null)
                {
                    display = $"{parent.DisplayName}{ProductCategory.SpiltChar}{display}";
                }
            }
            productCategory.SetDisplayName(display);
            // Applies the caller's concurrency stamp when one is given, so the update is checked
            // against the version the caller read.
            productCategory.SetConcurrencyStampIfNotNull(concurrencyStamp);
            return await _productCategoryRepository.UpdateAsync(productCategory).ConfigureAwait(false);
        }
    }
}
