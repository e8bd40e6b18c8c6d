/*
 * Domain service for product rules that span several repositories. IsMustReturnedAsync resolves
 * the must-return flag through the product and then its category, caching the result per product
 * Id. SetQrCodeAsync moves the single QrCode field into the QR code list. CheckDeletionAsync
 * blocks deleting a product that any SKU references. CheckProductAsync rejects a duplicate of
 * name, specification, supplier and factory. None of these methods saves the product.
 */
using Jalrinix.SparePartManagement.ProductCategories;
using Jalrinix.SparePartManagement.RequestFormItems;
using JetBrains.Annotations;
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Caching;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using Volo.Abp.Guids;

namespace Jalrinix.SparePartManagement.Products
{
    public class ProductManager : DomainService, IProductManager
    {

        protected IDistributedCache<ProductIsMustReturnedCachedItem> DistributedCache { get; }
        private readonly IProductRepository _productRepository;
        private readonly IProductCategoryRepository _productCategoryRepository;
        private readonly ProductSkus.IProductSkuRepository _productSkuRepository;
        public ProductManager(IDistributedCache<ProductIsMustReturnedCachedItem> distributedCache,
            IProductRepository productRepository,
            IProductCategoryRepository productCategoryRepository,
                        ProductSkus.IProductSkuRepository productSkuRepository
)
        {
            DistributedCache = distributedCache;
            _productRepository = productRepository;
            _productCategoryRepository = productCategoryRepository;
            _productSkuRepository = productSkuRepository;
        }


        public async Task<bool?> IsMustReturnedAsync(Guid productId)
        {
            // The factory runs only on a cache miss. The product's own flag wins. If it is null,
            // the category's flag is used. If the category is missing or also null, NULL is
            // cached, so an unset product is not queried again until the update handler evicts it.
            // GetAsync throws when the product does not exist, and nothing is cached then.
            var productIsMustReturnedCachedItem = await DistributedCache.GetOrAddAsync(
              productId.ToString(),
              async () =>
              {
                  var product = await _productRepository.GetAsync(productId).ConfigureAwait(false);

                  if (product.IsMustReturned.HasValue)
                  {
                      return new ProductIsMustReturnedCachedItem(product.IsMustReturned.Value);
                  }
                  if (product.ProductCategoryId.HasValue)
                  {
                      var productCategory = await _productCategoryRepository.FindAsync(product.ProductCategoryId.Value).ConfigureAwait(false);
                      if (productCategory != null)
                      {
                          if (productCategory.IsMustReturned.HasValue)
                          {
                              return new ProductIsMustReturnedCachedItem(productCategory.IsMustReturned.Value);
                          }
                      }
                  }
                  return ProductIsMustReturnedCachedItem.NULL;


              }
          ).ConfigureAwait(false);
            // Holds the resolved must-return value despite its name. Null means the flag is unset
            // at both levels.
            return productIsMustReturnedCachedItem.IsSupportScanning;
        }
        /// <summary>
        /// 填充二维码，
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public async Task SetQrCodeAsync(Product entity)
        {
            // Blank or whitespace codes are skipped. AddQrCode also ignores a code already in the
            // list, so calling this twice adds only one entry.
            if(!string.IsNullOrWhiteSpace(entity.QrCode))
            {
               
               entity.AddQrCode(new ProductQrCode(GuidGenerator.Create(),entity.Id, entity.QrCode));
            }
            await Task.CompletedTask.ConfigureAwait(false);
        }

        public async Task CheckDeletionAsync([NotNull] Guid productId)
        {
            if (await _productSkuRepository.AnyAsync(x => x.ProductId == productId).ConfigureAwait(false))
            {
                throw new UserFriendlyException($"不可删除，该产品已被使用！");
            }
        }

        public async Task CheckProductAsync([NotNull] string name, [NotNull] string specification, Guid? supplierId = null, Guid? productFactoryId = null, Guid? id = null)
        {

            var query = await _productRepository.GetQueryableAsync().ConfigureAwait(false);
            // Supplier and factory must match as well, so the same name and specification under
            // another supplier is allowed.
            query = query.Where(x => x.Name == name && x.Specification == specification)
                         .Where(x => x.SupplierId == supplierId && x.ProductFactoryId == productFactoryId);
            var one = await AsyncExecuter.FirstOrDefaultAsync(query).ConfigureAwait(false);
            if (one == null)
            {
                return;
            }

            // With no id (a create), any match fails. With an id (an update), only a match on a
            // different product fails. For example, saving product A unchanged passes because the
            // match is A itself.
            if ((one != null && !id.HasValue) || (id.HasValue && one != null && id.Value != one.Id))
            {
                throw new BusinessException("SparePartManagement:00012")
                    .WithData("Name", name);
            }
        }
    }
}
