/*
 * Covers product-level domain checks. They are a nullable must-return flag, setting a product's QR
 * code, a deletion check, and a check on name and specification with an optional supplier, factory
 * and id.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Services;

namespace Jalrinix.SparePartManagement.Products;

public interface IProductManager : IDomainService
{
    Task<bool?> IsMustReturnedAsync(Guid productId);

    Task SetQrCodeAsync(Product entity);

    Task CheckDeletionAsync(Guid productId);

    Task CheckProductAsync(string name, string specification, Guid? supplierId = null, Guid? productFactoryId = null,
        Guid? id = null);
}
