using Jalrinix.SparePartManagement.BusinessLinking;
using Jalrinix.SparePartManagement.RequestForms;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class BusinessLinkManagerTests : SparePartManagementTestBase
{
    [Fact]
    public async Task A_request_form_is_linked_once_to_its_business_however_often_it_changes()
    {
        var repository = GetRequiredService<IRequestFormRepository>();
        var linked = new RequestForm(Guid.NewGuid(), "take", Guid.NewGuid(), DateTime.Now, "user", RequestFormState.Ready, RequestFormType.Take) { Batch = "R1" }
            .LinkBusiness(RequestFormBusinessType.WorkOrder, "WO-1");
        var unlinked = new RequestForm(Guid.NewGuid(), "take", Guid.NewGuid(), DateTime.Now, "user", RequestFormState.Ready, RequestFormType.Take) { Batch = "R2" };

        await WithUnitOfWorkAsync(async () => { await repository.InsertAsync(linked); await repository.InsertAsync(unlinked); });
        await WithUnitOfWorkAsync(() => repository.UpdateAsync(linked.SetState(RequestFormState.Reviewed)));

        var link = Assert.Single(await GetRequiredService<IBusinessLinkRepository>().GetListAsync());
        Assert.Equal((linked.Id.ToString(), BusinessLinkBusinessType.RequestForm, "R1", "WO-1", BusinessLinkBusinessType.WorkOrder, "WO-1"),
            (link.EntityId, link.EntityType, link.EntityTitle, link.BusinessId, link.BusinessType, link.BusinessTitle));
    }
}
