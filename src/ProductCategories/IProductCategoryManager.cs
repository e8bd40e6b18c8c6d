/*
 * Sets out how product categories are created, updated and checked before deletion. Create and
 * update each return the resulting ProductCategory; the deletion check returns only a Task.
 */
using System;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.StoreRooms;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Services;

namespace Jalrinix.SparePartManagement.ProductCategories;

public interface IProductCategoryManager : IDomainService
{
    /// <summary>
    /// CategoryCode, Remark and OtherName have no defaults here and must always be passed. category
    /// defaults to the enum member 医疗劳保用品 when omitted.
    /// </summary>
    Task<ProductCategory> CreateAsync(string name,  string CategoryCode, string Remark, string OtherName, Guid? parentId =null, string description = null, bool? isMustReturned = null, ProductCategoryEnum category = ProductCategoryEnum.医疗劳保用品);
    /// <summary>
    /// The parameter order differs from CreateAsync: CategoryCode, Remark and OtherName come after
    /// concurrencyStamp and are optional. Positional arguments copied from a CreateAsync call would
    /// land in the wrong parameters.
    /// </summary>
    Task<ProductCategory> UpdateAsync(Guid id, string name, Guid? parentId = null, string description = null, bool? isMustReturned = null, string concurrencyStamp = null,string CategoryCode=null,string Remark=null,string OtherName=null, ProductCategoryEnum category = ProductCategoryEnum.医疗劳保用品);
    Task CheckDeletionAsync(Guid id);
}
