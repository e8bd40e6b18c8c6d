/*
 * Queries product categories held in memory and adds stock figures to them. Plain lists and counts
 * share ApplyFilter; GetListWithStockAsync filters and orders the categories, computes each one's
 * quantities in WithStock from the Product and ProductSku sets, and, when the sorting names a
 * stock field, sorts and pages the computed rows instead of the categories. Because one row is
 * made per category, GetCountWithStockAsync can reuse the plain count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Jalrinix.Abp.Trees;
using Jalrinix.SparePartManagement.ProductCategories;
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.Products;
using Volo.Abp.DependencyInjection;

namespace Jalrinix.SparePartManagement.MemoryDb
{
    public class ProductCategoryRepository : TreeRepository<ProductCategory>, IProductCategoryRepository, ITransientDependency
    {
        /// <summary>Fields of <see cref="ProductCategoryWithStock"/> that sort on the computed stock.</summary>
        protected static readonly string[] StockSortingFields =
        {
            nameof(ProductCategoryWithStock.TotalQuantity), nameof(ProductCategoryWithStock.MinQuantity), nameof(ProductCategoryWithStock.AlertStatus)
        };

        /// <summary>Matches the user-given CategoryCode, not the tree Code.</summary>
        public virtual async Task<ProductCategory> FindByCodeAsync(string code)
        {
            return (await GetQueryableAsync()).FirstOrDefault(e => e.CategoryCode == code);
        }

        public virtual async Task<ProductCategory> FindByNameAsync(string name, Guid? parentId = null, CancellationToken cancellationToken = default)
        {
            // Both name and parent must match exactly; a null parentId looks only among categories
            // whose ParentId is null.
            return (await GetQueryableAsync()).FirstOrDefault(e => e.Name == name && e.ParentId == parentId);
        }

        public virtual async Task<List<ProductCategory>> GetListAsync(
            string filterText = null,
            string name = null,
            string description = null,
            bool? isMustReturned = null,
            string sorting = null,
            int maxResultCount = int.MaxValue,
            int skipCount = 0,
            CancellationToken cancellationToken = default)
        {
            var query = ApplyFilter(await GetQueryableAsync(), filterText, name, description, isMustReturned);
            // Default order is the tree Code rather than Name.
            return query.OrderBy(string.IsNullOrWhiteSpace(sorting) ? nameof(ProductCategory.Code) : sorting)
                .PageBy(skipCount, maxResultCount)
                .ToList();
        }

        public virtual async Task<long> GetCountAsync(
            string filterText = null,
            string name = null,
            string description = null,
            bool? isMustReturned = null,
            CancellationToken cancellationToken = default)
        {
            return ApplyFilter(await GetQueryableAsync(), filterText, name, description, isMustReturned).LongCount();
        }

        /// <summary>
        /// TotalQuantity is the SKU quantity of the products in the category itself and MinQuantity
        /// the sum of their MinStock. A sorting that names TotalQuantity, MinQuantity or AlertStatus
        /// sorts those figures; any other sorting names category fields.
        /// </summary>
        public virtual async Task<List<ProductCategoryWithStock>> GetListWithStockAsync(
            string filterText = null,
            string name = null,
            string description = null,
            bool? isMustReturned = null,
            string sorting = null,
            int maxResultCount = int.MaxValue,
            int skipCount = 0,
            CancellationToken cancellationToken = default)
        {
            // The check looks at the start of the sorting text and ignores case, so "totalquantity
            // desc" counts as a stock sorting while "Name desc" does not.
            var isStockSorting = !string.IsNullOrWhiteSpace(sorting) &&
                StockSortingFields.Any(f => sorting.TrimStart().StartsWith(f, StringComparison.OrdinalIgnoreCase));
            // All filtered categories are materialized before paging, since stock can only be
            // computed in memory. For a stock sorting they are first put in Code order, and
            // because the later in-memory OrderBy is stable, categories with equal quantities keep
            // that Code order.
            var categories = ApplyFilter(await GetQueryableAsync(), filterText, name, description, isMustReturned)
                .OrderBy(string.IsNullOrWhiteSpace(sorting) || isStockSorting ? nameof(ProductCategory.Code) : sorting)
                .ToList();
            var rows = WithStock(categories).AsQueryable();
            // Paging happens on the rows so that a stock sorting orders across all categories, not
            // just one page.
            return (isStockSorting ? rows.OrderBy(sorting) : rows)
                .PageBy(skipCount, maxResultCount)
                .ToList();
        }

        public virtual async Task<long> GetCountWithStockAsync(
            string filterText = null,
            string name = null,
            string description = null,
            bool? isMustReturned = null,
            CancellationToken cancellationToken = default)
        {
            // WithStock yields exactly one row per category, so the filtered category count is
            // also the row count.
            return await GetCountAsync(filterText, name, description, isMustReturned, cancellationToken);
        }

        protected virtual IQueryable<ProductCategory> ApplyFilter(
            IQueryable<ProductCategory> query,
            string filterText,
            string name,
            string description,
            bool? isMustReturned)
        {
            // filterText looks for a substring in any of six text fields, skipping null ones; name
            // and description narrow further, and all conditions combine with AND.
            return query
                .WhereIf(!string.IsNullOrWhiteSpace(filterText), e =>
                    (e.Name != null && e.Name.Contains(filterText)) ||
                    (e.DisplayName != null && e.DisplayName.Contains(filterText)) ||
                    (e.CategoryCode != null && e.CategoryCode.Contains(filterText)) ||
                    (e.OtherName != null && e.OtherName.Contains(filterText)) ||
                    (e.Description != null && e.Description.Contains(filterText)) ||
                    (e.Remark != null && e.Remark.Contains(filterText)))
                .WhereIf(!string.IsNullOrWhiteSpace(name), e => e.Name != null && e.Name.Contains(name))
                .WhereIf(!string.IsNullOrWhiteSpace(description), e => e.Description != null && e.Description.Contains(description))
                .WhereIf(isMustReturned.HasValue, e => e.IsMustReturned == isMustReturned);
        }

        protected virtual List<ProductCategoryWithStock> WithStock(List<ProductCategory> categories)
        {
            // Only products directly in these categories are read; products of child categories
            // are not added to a parent.
            var ids = categories.Select(e => e.Id).ToList();
            var products = Query<Product>().Where(e => e.ProductCategoryId.HasValue && ids.Contains(e.ProductCategoryId.Value)).ToList();
            var productIds = products.Select(e => e.Id).ToList();
            // Example: product P1 with SKUs of 3 and 4 gives 7; a product with no SKU gets no
            // entry.
            var stockByProduct = Query<ProductSku>().Where(e => productIds.Contains(e.ProductId))
                .GroupBy(e => e.ProductId)
                .ToDictionary(g => g.Key, g => g.Sum(e => e.Num));
            // The ! is backed by the HasValue filter above. Looking up a category with no products
            // yields an empty group, so its sums are 0.
            var productsByCategory = products.ToLookup(e => e.ProductCategoryId!.Value);
            // Continuing the example, a category holding P1 (MinStock 5) and P2 (no SKU, MinStock
            // 2) gets TotalQuantity 7 + 0 = 7 and MinQuantity 5 + 2 = 7.
            return categories.Select(c => new ProductCategoryWithStock
            {
                Category = c,
                TotalQuantity = productsByCategory[c.Id].Sum(p => stockByProduct.GetValueOrDefault(p.Id)),
                MinQuantity = productsByCategory[c.Id].Sum(p => p.MinStock)
            }).ToList();
        }
    }
}
