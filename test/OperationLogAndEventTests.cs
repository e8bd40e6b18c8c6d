/*
 * Runs insert, update and delete of a check form and a request form, each in its own unit of work.
 * Each step must write one operation log holding the form's state at that moment. Only the request
 * form's creation should reach the distributed handler as an EntityCreatedEto.
 */
using Jalrinix.OperationLogging.Logging.Entities;
using Jalrinix.SparePartManagement.RequestForms;
using Jalrinix.SparePartManagement.StoreCheckForms;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Domain.Entities.Events.Distributed;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Distributed;
using Xunit;

namespace Jalrinix.SparePartManagement.Tests;

public class OperationLogAndEventTests : SparePartManagementTestBase
{
    private readonly List<RequestFormEto> _createdEtos = new();

    /// <summary>
    /// Registered as an instance, so the handler is found through its instance type and adds every
    /// received eto to the list the tests read.
    /// </summary>
    protected override void ConfigureServices(IServiceCollection services) =>
        services.AddSingleton(new RequestFormEtoHandler(_createdEtos));

    /// <summary>
    /// Logs are sorted by operation type so that create, edit and delete come out in a fixed order
    /// to compare as pairs.
    /// </summary>
    private async Task<List<(string Description, string State)>> LogsOfAsync(Guid entityId) =>
        (await GetRequiredService<IRepository<EntityOperationLog, Guid>>().GetListAsync(x => x.EntityId == entityId.ToString()))
        .OrderBy(x => x.OperationType).Select(x => (x.Description, x.State)).ToList();

    [Fact]
    public async Task Creating_editing_and_deleting_a_check_form_writes_its_operation_logs()
    {
        var (room, shelf) = await CreateRoomAsync();
        var manager = GetRequiredService<IStoreCheckFormManager>();
        var form = manager.Create(room.Id, Guid.NewGuid(), "checker");

        await WithUnitOfWorkAsync(async () => await manager.CreateAsync(form));
        await WithUnitOfWorkAsync(async () => await manager.UpdateAsync(form));
        await WithUnitOfWorkAsync(() => GetRequiredService<IStoreCheckFormRepository>().DeleteAsync(form));

        Assert.Equal(new[] { ("发起盘点单", "待提交"), ("编辑盘点单", "待提交"), ("删除盘点单", "待提交") }, await LogsOfAsync(form.Id));
    }

    [Fact]
    public async Task Creating_a_request_form_logs_it_and_publishes_its_eto()
    {
        var form = new RequestForm(Guid.NewGuid(), "take", Guid.NewGuid(), DateTime.Now, "user", RequestFormState.Ready, RequestFormType.Take) { Batch = "R7" };
        var repository = GetRequiredService<IRequestFormRepository>();

        await WithUnitOfWorkAsync(async () => await repository.InsertAsync(form));
        // The state moves to Reviewed here, so the edit and delete logs carry that state, while
        // the create log keeps the earlier one.
        await WithUnitOfWorkAsync(async () => await repository.UpdateAsync(form.SetState(RequestFormState.Reviewed)));
        await WithUnitOfWorkAsync(() => repository.DeleteAsync(form));

        // The handler only takes EntityCreatedEto, so the update and delete add nothing. The eto
        // still shows the state at creation, Ready.
        var eto = Assert.Single(_createdEtos);
        Assert.Equal((form.Id, "take", "R7", RequestFormState.Ready), (eto.Id, eto.Title, eto.Batch, eto.State));
        Assert.Equal(new[] { ("发起领用申请", "待审核"), ("编辑领用申请", "已审核"), ("删除领用申请", "已审核") }, await LogsOfAsync(form.Id));
    }

    private class RequestFormEtoHandler : IDistributedEventHandler<EntityCreatedEto<RequestFormEto>>
    {
        private readonly List<RequestFormEto> _received;

        public RequestFormEtoHandler(List<RequestFormEto> received) => _received = received;

        public Task HandleEventAsync(EntityCreatedEto<RequestFormEto> eventData)
        {
            _received.Add(eventData.Entity);
            return Task.CompletedTask;
        }
    }
}
