/*
 * Tests for the store form repository. One test checks the per-product item figures, which sum
 * valid in-window form lines and stock held in SKUs, together with the paged item lines. The other
 * checks form lists filtered by product, room, type, text, validity and time. Every form is built
 * by the Form helper with exactly one item, so each form contributes one line.
 */
using Jalrinix.SparePartManagement.ProductSkus;
using Jalrinix.SparePartManagement.StoreForms;
using Jalrinix.SparePartManagement.StoreRooms;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class StoreFormRepositoryTests : SparePartManagementTestBase
{
    /// <summary>
    /// A fixed base time lets each form sit a known number of days before or after the window Day
    /// to Day+5 that the queries use.
    /// </summary>
    private static readonly DateTime Day = new(2024, 5, 1);

    [Fact]
    public async Task Item_list_pages_lines_and_sums_forms_and_stock()
    {
        var forms = GetRequiredService<IStoreFormRepository>();
        // The room is really inserted, with the name "main", so that the Room navigation loaded on
        // each line can be checked further down.
        var room = (await GetRequiredService<IRepository<StoreRoom, Guid>>().InsertAsync(new StoreRoom(Guid.NewGuid(), "main", "S01", true, null))).Id;
        var skus = GetRequiredService<IRepository<ProductSku, Guid>>();
        var (product, area) = (Guid.NewGuid(), Guid.NewGuid());
        // Only this SKU is in the queried room and area, so the expected stock total is 7. The 100
        // units on the second SKU are in another room and must not be counted.
        await skus.InsertAsync(new ProductSku(Guid.NewGuid(), product, room, 7, shelfId: area));
        await skus.InsertAsync(new ProductSku(Guid.NewGuid(), product, Guid.NewGuid(), 100));
        // The forms are InStore 10, Take 3, an invalid InStore 5 and an InStore 8 nine days before
        // Day. Only the first two are both valid and inside the window, which gives InStore 10 and
        // out 3.
        await forms.InsertAsync(Form(StoreFormType.InStore, Day, product, room, 10, area));
        await forms.InsertAsync(Form(StoreFormType.Take, Day.AddDays(1), product, room, 3, area));
        await forms.InsertAsync(Form(StoreFormType.InStore, Day.AddDays(2), product, room, 5, area).SetIsInvalid(true));
        await forms.InsertAsync(Form(StoreFormType.InStore, Day.AddDays(-9), product, room, 8, area));
        var other = Guid.NewGuid();
        // Another product in the same room supplies a second figure row for the sorted query
        // below.
        await forms.InsertAsync(Form(StoreFormType.InStore, Day, other, room, 20, area));

        // maxResultCount limits only the lines. The figures still cover every matching line.
        var (figures, lines) = await forms.GetItemListAsync(product, room, area, Day, Day.AddDays(5), maxResultCount: 1);

        var figure = Assert.Single(figures);
        Assert.Equal((10m, 3m, 7m), (figure.InStoreCount, figure.OutStoreCount, figure.TotalCount));
        // The single line left on the page is the Take form, so the default line order puts it
        // ahead of the earlier InStore line.
        Assert.Equal(StoreFormType.Take, Assert.Single(lines).StoreForm.FormType);
        Assert.Equal("main", lines[0].StoreFormItem.Room.Name);
        // The count ignores paging and still excludes the invalid form and the out-of-window form,
        // so it is 2.
        Assert.Equal(2, await forms.GetItemCountAsync(product, room, area, Day, Day.AddDays(5)));
        // With no product or date filter, the product's InStore figure is 10 + 8 = 18 against 20
        // for the other product, so the other product sorts first. If the invalid 5 were counted,
        // the product would reach 23 and lead.
        var (sorted, _) = await forms.GetItemListAsync(roomId: room, sorting: "InStoreCount desc");
        Assert.Equal(new[] { other, product }, sorted.Select(f => f.ProductId));
    }

    [Fact]
    public async Task Lists_forms_by_product_and_by_filters()
    {
        var forms = GetRequiredService<IStoreFormRepository>();
        // These room ids are never inserted as StoreRoom rows. The forms refer to them only by id.
        var (product, room, otherRoom) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
        var inStore = await forms.InsertAsync(Form(StoreFormType.InStore, Day, product, room, 10));
        var take = await forms.InsertAsync(Form(StoreFormType.Take, Day.AddDays(1), product, otherRoom, 3));
        var invalid = await forms.InsertAsync(Form(StoreFormType.InStore, Day.AddDays(2), product, room, 5).SetIsInvalid(true));
        // A snapshot is attached only to the valid InStore form, so the by-product result must
        // carry exactly that one.
        await GetRequiredService<IStoreFormProductSnapshootRespository>().InsertAsync(new StoreFormProductSnapshoot(product, inStore.Id, 10, 10, 0));

        // The room filter drops the Take form in the other room, and the invalid form is excluded
        // by default, so one result remains.
        var byProduct = Assert.Single(await forms.GetListByProductAsync(product, Day, Day.AddDays(5), room));

        Assert.Equal(inStore.Id, byProduct.Form.Id);
        Assert.Equal(10, Assert.Single(byProduct.Snapshoots).AfterNum);
        // With containsInvalid and no dates, both forms in the room count: the valid InStore and
        // the invalid one.
        Assert.Equal(2, await forms.GetCountByProductAsync(product, null, null, room, containsInvalid: true));
        // A list of form types matches any of them. Only the Take form qualifies.
        Assert.Equal(take.Id, Assert.Single(await forms.GetListAsync(formType: new[] { StoreFormType.Take, StoreFormType.TakeDirect })).Id);
        // Ascending OperationTime puts the earliest form, the InStore at Day, first on a page of
        // one.
        Assert.Equal(inStore.Id, Assert.Single(await forms.GetListAsync(sorting: "OperationTime", skipCount: 0, maxResultCount: 1)).Id);
        // The form number is "B" plus the quantity, so "B5" matches only the invalid form.
        Assert.Equal(1, await forms.GetCountAsync(filterText: "B5", isInvalid: true));
        // The invalid form is both the last one inserted and the one with the latest operation
        // time.
        Assert.Equal(invalid.Id, (await forms.GetLastOrNullAsync())!.Id);
        // Only the Take form's item uses otherRoom, which is enough for HasRoomIdAsync to return
        // true.
        Assert.True(await forms.HasRoomIdAsync(otherRoom));
        Assert.False(await forms.HasRoomIdAsync(Guid.NewGuid()));
    }

    /// <summary>
    /// Builds a form with one item for the given product, room and optional shelf. The form number
    /// is "B" plus num, so num 10 gives "B10", which the text filter tests rely on.
    /// </summary>
    private static StoreForm Form(StoreFormType type, DateTime time, Guid productId, Guid roomId, decimal num, Guid? shelfId = null)
    {
        var form = new StoreForm(Guid.NewGuid(), "form", "B" + num, type, Guid.NewGuid(), "keeper", time);
        form.Items.Add(new StoreFormItem(Guid.NewGuid(), form.Id, productId, roomId, num, shelfId: shelfId));
        return form;
    }
}
