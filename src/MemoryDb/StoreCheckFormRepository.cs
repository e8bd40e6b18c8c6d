/*
 * Answers StoreCheckForm queries from the in-memory store. Each list method and its count method
 * run the same ApplyFilter, so for the same arguments a page and its total match. Lists are then
 * sorted with Dynamic LINQ strings and cut with PageBy. Navigation properties are set by hand:
 * FillDetails, and GetProductsAsync for product lines, copy related products, SKUs, rooms, areas,
 * plans and jobs onto the entities from Id lookups. Details are filled only on request and only
 * after paging, so only the returned forms are touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.Products;
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.StoreCheckForms;
using Jalrinix.SparePartManagement.StoreCheckJobs;
using Jalrinix.SparePartManagement.StoreChecks;
using Jalrinix.SparePartManagement.StoreRoomAreas;
using Jalrinix.SparePartManagement.StoreRooms;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.MemoryDb;

namespace Jalrinix.SparePartManagement.MemoryDb
{
    public class StoreCheckFormRepository : MemoryDbRepository<StoreCheckForm, Guid>, IStoreCheckFormRepository, ITransientDependency
    {
        /// <summary>
        /// Sorts newest first; Id breaks ties between equal creation times, so paging order stays
        /// stable.
        /// </summary>
        private const string DefaultSorting = nameof(StoreCheckForm.CreationTime) + " desc, " + nameof(StoreCheckForm.Id);

        /// <summary>
        /// Sorts product lines by their Sort value, and by ProductId where Sort values are equal.
        /// </summary>
        private const string DefaultProductSorting = nameof(StoreCheckFormProduct.Sort) + ", " + nameof(StoreCheckFormProduct.ProductId);

        public virtual async Task<List<StoreCheckForm>> GetListByJobIdAsync(Guid jobId, CancellationToken cancellationToken = default)
        {
            // Gives every form of the job, oldest-first order excluded, with no details filled; an
            // unknown job yields an empty list.
            return (await GetQueryableAsync()).Where(e => e.JobId == jobId).OrderBy(DefaultSorting).ToList();
        }

        public virtual async Task<StoreCheckForm?> FindByBatch(string batch, bool includeDetails = true, CancellationToken cancellationToken = default)
        {
            // Takes the first form whose Batch equals the text exactly; an unmatched batch returns
            // null and skips detail filling.
            var form = (await GetQueryableAsync()).FirstOrDefault(e => e.Batch == batch);
            if (form != null && includeDetails)
            {
                FillDetails(new[] { form });
            }

            return form;
        }

        public virtual async Task<List<StoreCheckForm>> GetListAsync(
            string? filterText = null,
            Guid? roomId = null,
            Guid? planId = null,
            Guid? jobId = null,
            Guid? userId = null,
            string? userName = null,
            StoreCheckFormStatus? status = null,
            List<Guid>? ids = null,
            string? sorting = null,
            int maxResultCount = int.MaxValue,
            int skipCount = 0,
            bool includeDetails = false, CancellationToken cancellationToken = default)
        {
            // A blank sorting falls back to DefaultSorting; the defaults of skip 0 and
            // int.MaxValue return every match.
            var forms = ApplyFilter(await GetQueryableAsync(), filterText, roomId, planId, jobId, userId, userName, status, ids)
                .OrderBy(string.IsNullOrWhiteSpace(sorting) ? DefaultSorting : sorting)
                .PageBy(skipCount, maxResultCount)
                .ToList();
            // Filling happens after paging, so the lookups are applied only to forms on this page.
            if (includeDetails)
            {
                FillDetails(forms);
            }

            return forms;
        }

        public virtual async Task<long> GetCountAsync(
            string? filterText = null,
            Guid? roomId = null,
            Guid? planId = null,
            Guid? jobId = null,
            Guid? userId = null,
            string? userName = null,
            StoreCheckFormStatus? status = null,
            List<Guid>? ids = null,
            CancellationToken cancellationToken = default)
        {
            // Uses the same filter as GetListAsync without sorting or paging, giving the total
            // behind a page.
            return ApplyFilter(await GetQueryableAsync(), filterText, roomId, planId, jobId, userId, userName, status, ids).LongCount();
        }

        public virtual async Task<int> GetProductCountAsync(Guid formId, CancellationToken cancellationToken = default)
        {
            // Counts the product lines of one form; an unknown formId gives 0.
            return (await GetQueryableAsync()).Where(e => e.Id == formId).SelectMany(e => e.Products).Count();
        }

        /// <summary>The form's products with their Product filled, sorted on StoreCheckFormProduct.</summary>
        public virtual async Task<List<StoreCheckFormProduct>> GetProductsAsync(
            Guid formId,
            string? sorting = null,
            int skipCount = 0,
            int maxResultCount = int.MaxValue,
            CancellationToken cancellationToken = default)
        {
            // Materialises the lines first so their Product can be set before sorting.
            var products = (await GetQueryableAsync()).Where(e => e.Id == formId).SelectMany(e => e.Products).ToList();
            // ToDictionary throws if two products share an Id; it is built once and reused for
            // every line.
            var productsById = Query<Product>().ToDictionary(e => e.Id);
            foreach (var product in products)
            {
                // A ProductId with no matching product leaves Product null rather than failing.
                product.Product = productsById.GetValueOrDefault(product.ProductId);
            }

            return products.AsQueryable()
                .OrderBy(string.IsNullOrWhiteSpace(sorting) ? DefaultProductSorting : sorting)
                .PageBy(skipCount, maxResultCount)
                .ToList();
        }

        protected virtual IQueryable<StoreCheckForm> ApplyFilter(
            IQueryable<StoreCheckForm> query,
            string? filterText,
            Guid? roomId,
            Guid? planId,
            Guid? jobId,
            Guid? userId,
            string? userName,
            StoreCheckFormStatus? status,
            List<Guid>? ids)
        {
            // WhereIf adds a predicate only when its condition holds, so null or blank arguments
            // do not narrow the result. Text matches are ordinal substring checks across title,
            // batch, user name and remark. A non-null but empty ids list matches no form.
            return query
                .WhereIf(!string.IsNullOrWhiteSpace(filterText), e =>
                    (e.Title != null && e.Title.Contains(filterText!)) ||
                    (e.Batch != null && e.Batch.Contains(filterText!)) ||
                    (e.UserName != null && e.UserName.Contains(filterText!)) ||
                    (e.Remark != null && e.Remark.Contains(filterText!)))
                .WhereIf(roomId.HasValue, e => e.RoomId == roomId)
                .WhereIf(planId.HasValue, e => e.PlanId == planId)
                .WhereIf(jobId.HasValue, e => e.JobId == jobId)
                .WhereIf(userId.HasValue, e => e.UserId == userId)
                .WhereIf(!string.IsNullOrWhiteSpace(userName), e => e.UserName != null && e.UserName.Contains(userName!))
                .WhereIf(status.HasValue, e => e.Status == status)
                .WhereIf(ids != null, e => ids!.Contains(e.Id));
        }

        /// <summary>Fills the form's room, plan and job, and each item's product, SKU, room and room area.</summary>
        protected virtual void FillDetails(IEnumerable<StoreCheckForm> forms)
        {
            // Each lookup covers its whole collection and is built once per call, not once per
            // form.
            var products = Query<Product>().ToDictionary(e => e.Id);
            var skus = Query<ProductSku>().ToDictionary(e => e.Id);
            var rooms = Query<StoreRoom>().ToDictionary(e => e.Id);
            var areas = Query<StoreRoomArea>().ToDictionary(e => e.Id);
            var plans = Query<StoreCheckPlan>().ToDictionary(e => e.Id);
            var jobs = Query<StoreCheckJob>().ToDictionary(e => e.Id);
            foreach (var form in forms)
            {
                // A form's room, plan and job ids are optional; a missing id or a dangling one
                // leaves the navigation null.
                form.Room = form.RoomId.HasValue ? rooms.GetValueOrDefault(form.RoomId.Value) : null;
                form.Plan = form.PlanId.HasValue ? plans.GetValueOrDefault(form.PlanId.Value) : null;
                form.Job = form.JobId.HasValue ? jobs.GetValueOrDefault(form.JobId.Value) : null;
                // Item RoomId is required, while SKU and shelf are optional. ShelfId is resolved
                // against the StoreRoomArea lookup.
                foreach (var item in form.Items)
                {
                    item.Product = products.GetValueOrDefault(item.ProductId);
                    item.ProductSku = item.ProductSkuId.HasValue ? skus.GetValueOrDefault(item.ProductSkuId.Value) : null;
                    item.Room = rooms.GetValueOrDefault(item.RoomId);
                    item.RoomArea = item.ShelfId.HasValue ? areas.GetValueOrDefault(item.ShelfId.Value) : null;
                }

                // Product lines get only their Product filled, from the same lookup used for
                // items.
                foreach (var product in form.Products)
                {
                    product.Product = products.GetValueOrDefault(product.ProductId);
                }
            }
        }
    }
}
