/*
 * Checks the product manager's must-return lookup, which falls back to the category and caches its
 * answers per product. Also covers building the QR code list, the deletion guard based on SKUs,
 * and the uniqueness check over name, specification, supplier and a further id.
 */
using Jalrinix.SparePartManagement.ProductCategories;
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.Products;
using Volo.Abp;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class ProductManagerTests : SparePartManagementTestBase
{
    private IProductManager Manager => GetRequiredService<IProductManager>();

    [Fact]
    public async Task Must_return_comes_from_the_product_else_its_category_and_is_cached_until_the_product_changes()
    {
        // The category flag is true, so any product without its own flag inherits true.
        var category = await GetRequiredService<IProductCategoryRepository>().InsertAsync(new ProductCategory(Guid.NewGuid(), "seals", null, null, null, isMustReturned: true));
        var products = GetRequiredService<IProductRepository>();
        // own sets false explicitly, which overrides the category. inherits leaves its flag unset.
        // none has no category at all.
        var own = await products.InsertAsync(new Product(Guid.NewGuid(), "pump", productCategoryId: category.Id, isMustReturned: false));
        var inherits = await products.InsertAsync(new Product(Guid.NewGuid(), "seal", productCategoryId: category.Id));
        var none = await products.InsertAsync(new Product(Guid.NewGuid(), "valve"));

        // The results are in order: the product's own false, the inherited true, and null when
        // neither the product nor a category gives a value.
        Assert.Equal(new bool?[] { false, true, null },
            new[] { await Manager.IsMustReturnedAsync(own.Id), await Manager.IsMustReturnedAsync(inherits.Id), await Manager.IsMustReturnedAsync(none.Id) });

        // Changed only in memory, without saving, so the manager still returns the earlier
        // answers, true and null, from its cache.
        category.IsMustReturned = false;
        none.IsMustReturned = true;
        Assert.Equal(new bool?[] { true, null }, new[] { await Manager.IsMustReturnedAsync(inherits.Id), await Manager.IsMustReturnedAsync(none.Id) });

        // Updating the product in a unit of work drops its cached answer, so the next read sees
        // the category's changed false.
        await WithUnitOfWorkAsync(() => products.UpdateAsync(inherits));
        Assert.False(await Manager.IsMustReturnedAsync(inherits.Id));
    }

    [Fact]
    public async Task The_qr_code_list_gets_the_products_own_code()
    {
        var coded = new Product(Guid.NewGuid(), "pump", qrCode: "QR-1");
        var plain = new Product(Guid.NewGuid(), "seal");

        // Each call fills the product's QrCodes list from its own qrCode value. A product without
        // one gets nothing added.
        await Manager.SetQrCodeAsync(coded);
        await Manager.SetQrCodeAsync(plain);

        var qrCode = Assert.Single(coded.QrCodes);
        Assert.Equal((coded.Id, "QR-1"), (qrCode.ProductId, qrCode.QrCode));
        Assert.Empty(plain.QrCodes);
    }

    [Fact]
    public async Task A_product_used_by_a_sku_cannot_be_deleted()
    {
        var (room, _) = await CreateRoomAsync();
        var used = await CreateProductAsync("pump");
        var unused = await CreateProductAsync("seal");
        // The SKU's quantity is 0, which shows that the mere existence of a SKU blocks deletion.
        await GetRequiredService<IProductSkuRepository>().InsertAsync(new ProductSku(Guid.NewGuid(), used.Id, room.Id, 0));

        // The guard throws UserFriendlyException here, not BusinessException.
        await Assert.ThrowsAsync<UserFriendlyException>(() => Manager.CheckDeletionAsync(used.Id));
        await Manager.CheckDeletionAsync(unused.Id);
    }

    [Fact]
    public async Task Name_specification_supplier_and_factory_are_unique_except_for_the_product_itself()
    {
        var supplier = Guid.NewGuid();
        var existing = await GetRequiredService<IProductRepository>().InsertAsync(new Product(Guid.NewGuid(), "bearing", supplierId: supplier, specification: "6204"));

        // The same name, specification and supplier as the stored product clash.
        Assert.Equal("SparePartManagement:00012", (await Assert.ThrowsAsync<BusinessException>(() => Manager.CheckProductAsync("bearing", "6204", supplier))).Code);
        // A different id does not help, because the clash is with another product.
        Assert.Equal("SparePartManagement:00012", (await Assert.ThrowsAsync<BusinessException>(() => Manager.CheckProductAsync("bearing", "6204", supplier, id: Guid.NewGuid()))).Code);
        // Passing the stored product's own id excludes it from the check, so no clash is found.
        await Manager.CheckProductAsync("bearing", "6204", supplier, id: existing.Id);
        await Manager.CheckProductAsync("bearing", "6204");
        // A random value in the fourth argument differs from the stored product's, so these values
        // are accepted.
        await Manager.CheckProductAsync("bearing", "6204", supplier, Guid.NewGuid());
    }
}
