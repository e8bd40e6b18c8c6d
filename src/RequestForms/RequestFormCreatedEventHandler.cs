using System;
using System.Threading.Tasks;
using Jalrinix.SparePartManagement.BusinessLinking;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;
using Volo.Abp.Uow;

namespace Jalrinix.SparePartManagement.RequestForms
{
    /// <summary>
    /// Despite its name, this runs when a form is created or updated, so a link is requested each
    /// time a form with a BusinessKey is saved; the manager links a form and a business once. A
    /// delete requests none.
    /// </summary>
    public class RequestFormCreatedEventHandler : ILocalEventHandler<EntityChangedEventData<RequestForm>>, ITransientDependency
    {

        private readonly IBusinessLinkManager _businessLinkManager;

        public RequestFormCreatedEventHandler(
            IBusinessLinkManager businessLinkManager)
        {
            _businessLinkManager = businessLinkManager;
        }


        [UnitOfWork]
        public virtual async Task HandleEventAsync(EntityChangedEventData<RequestForm> eventData)
        {
            // Forms without a business key, and deleted forms, are never linked.
            if (!eventData.Entity.BusinessKey.IsNullOrEmpty() && eventData is not EntityDeletedEventData<RequestForm>)
            {
                var createTask = _businessLinkManager.CreateAsync(
                        eventData.Entity.Id.ToString(),
                        eventData.Entity.FormType.ToBusinessLinkType(),
                        eventData.Entity.BusinessKey,
                        eventData.Entity.BusinessType.ToBusinessLinkType(),
                        eventData.Entity.Batch,
                        businessTitle: eventData.Entity.BusinessKey,
                        tenantId: eventData.Entity.TenantId
                    )
                    .ConfigureAwait(false);
                await createTask;
            }
        }
    }
}
