/*
 * Creates and updates product factory records, with a helper that reuses an existing factory found
 * by exact name instead of adding a second one.
 */
using System;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.ProductFactories;

using Volo.Abp.Domain.Repositories;

using Volo.Abp;
using Volo.Abp.Domain.Services;
using Volo.Abp.EventBus;
using Volo.Abp.Threading;
using Volo.Abp.Uow;
using System.Linq;
using Volo.Abp.Domain.Entities;

namespace Jalrinix.SparePartManagement.ProductFactories
{
    public class ProductFactoryManager : DomainService
    {
        private readonly IProductFactoryRepository _productFactoryRepository;

        public ProductFactoryManager(IProductFactoryRepository productFactoryRepository)
        {
            _productFactoryRepository = productFactoryRepository;
        }

        /// <summary>
        /// Looks for a factory whose FactoryName equals name. When none exists, it creates one with
        /// only the name set and the other fields null, and CreateAsync saves it at once.
        /// </summary>
        public async Task<ProductFactory> CreateIfNotContainesAsync(String name)
        {
            var maybe = await _productFactoryRepository.FirstOrDefaultAsync(x => x.FactoryName == name).ConfigureAwait(false);
            if (maybe == null)
            {
                return await CreateAsync(name).ConfigureAwait(false);
            }
            return maybe;
        }

        [UnitOfWork]
        public async Task<ProductFactory> CreateAsync (String factoryName,
            string factoryCode = null,
            string address = null,
            string contacts = null,
            string tel = null)
        {
            var productFactory = new ProductFactory(GuidGenerator.Create(), factoryName, factoryCode, address, contacts, tel);
            // The true argument saves immediately, so the returned entity is already written.
            return await _productFactoryRepository.InsertAsync(productFactory, true).ConfigureAwait(false);
        }

        /// <summary>
        /// Every field is overwritten, with null for any argument left out, so callers must pass
        /// all current values to keep them. Throws EntityNotFoundException when id does not exist.
        /// </summary>
        public async Task<ProductFactory> UpdateAsync (
            Guid id,
            string factoryName = null,
            string factoryCode = null,
            string address = null,
            string contacts = null,
            string tel = null)
        {
            var queryable = (await _productFactoryRepository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.Id == id);

            var productFactory = await AsyncExecuter.FirstOrDefaultAsync(queryable).ConfigureAwait(false)
                ?? throw new EntityNotFoundException(typeof(ProductFactory), id);

            productFactory.FactoryName = factoryName;
            productFactory.FactoryCode = factoryCode;
            productFactory.Address = address;
            productFactory.Contacts = contacts;
            productFactory.Tel = tel;

            return await _productFactoryRepository.UpdateAsync(productFactory).ConfigureAwait(false);
        }

    }

}
