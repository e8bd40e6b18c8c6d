/*
 * Moves SKU quantities into and out of rooms against a store form and one of its items. Most moves
 * come in two forms, one taking ids and a quantity, the other a StoreFormItem. Each move returns
 * the SKU with BeforeNum, its quantity before the change. TryOutStoreAsync returns a
 * SkuOutStoreModel for a product, room and quantity instead.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Services;
using Jalrinix.SparePartManagement.StoreForms;


namespace Jalrinix.SparePartManagement.ProductSkus;

public interface IProductSkuManager : IDomainService
{ 
    Task<decimal> GetTotalStockAsync(Guid productId);
    Task<ProductSku> CreateAsync(Guid productId, Guid roomId, decimal num,Guid storeFormId,Guid storeFormItemid, DateTime? productionDate = null, Guid? shelfId = null,string assetCodes = null);

    Task<ProductSku> CreateAsync(StoreFormItem storeFormItem);


    Task<ProductSku> FindAsync(Guid productId, Guid roomId, DateTime? productionDate = null, Guid? shelfId = null);

    /// <summary>
    /// Returns the SKU together with BeforeNum, its quantity before this change.
    /// </summary>
    Task<(ProductSku Sku, decimal BeforeNum)> CheckOutStoreAsync(Guid skuId, decimal num,Guid storeFormId,Guid storeFormItemid,string assetCodes =null);
    Task<(ProductSku Sku, decimal BeforeNum)> CheckOutStoreAsync(StoreFormItem storeformitem);

      /// <summary>
      /// skuId is nullable while product, room, production date and shelf are also passed. A
      /// check-in can therefore be made without naming an existing SKU.
      /// </summary>
      Task<(ProductSku Sku, decimal BeforeNum)> CheckInStoreAsync(Guid? skuId, Guid productId,Guid roomId, decimal num,Guid storeFormId,Guid storeFormItemid, DateTime? productionDate = null,Guid? shelfId = null, string assetCodes =null);
      Task<(ProductSku Sku, decimal BeforeNum)> CheckInStoreAsync(StoreFormItem storeformitem);
      Task<(ProductSku Sku, decimal BeforeNum)> OutStoreAsync(Guid skuId, decimal num,Guid storeFormId,Guid storeFormItemid, string assetCodes =null);

      Task<(ProductSku Sku, decimal BeforeNum)> InStoreAsync(Guid? skuId, Guid productId, Guid roomId, decimal num, Guid storeFormId, Guid storeFormItemid, DateTime? productionDate = null, Guid? shelfId = null, string assetCodes = null);
      Task<(ProductSku Sku, decimal BeforeNum)> InStoreAsync(StoreFormItem storeformItem);
      /// <summary>
      /// This overload needs a non-null skuId and takes no product, room, date or shelf, so it
      /// works only from an existing SKU's id.
      /// </summary>
      Task<(ProductSku Sku, decimal BeforeNum)> InStoreAsync(Guid skuId, decimal num, Guid storeFormId, Guid storeFormItemid);



    Task<SkuOutStoreModel> TryOutStoreAsync(Guid productId,Guid roomId,decimal num);
    

}
