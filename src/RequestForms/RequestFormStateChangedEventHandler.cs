/*
 * Defines the local event raised when a request form changes state, and a handler that reacts to
 * it. When a move request reaches AddedToStock and is flagged IsAutoCompleted, the handler runs
 * the move at once through RequestFormManager.MoveAsync. Any exception is logged and swallowed, so
 * a failed automatic move does not fail the code that published the event.
 */
using Jalrinix.SparePartManagement.ProductStockLocking;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus;
using Volo.Abp.Guids;
using Volo.Abp.Uow;

namespace Jalrinix.SparePartManagement.RequestForms
{
    [EventName("RequestFormStateChanged")]
    public class RequestFormStateChangedEventData
    {
        public RequestForm Entity { get; set; }

        public RequestFormState NewState { get; set; }

        public RequestFormState OldState { get; set; }
        /// <summary>
        /// Only Entity is set here. NewState and OldState must be assigned separately, and the
        /// handler reads NewState.
        /// </summary>
        public RequestFormStateChangedEventData(RequestForm entity)
        {
            Entity = entity;
        }
    }
    public class RequestFormStateChangedEventHandler : ILocalEventHandler<RequestFormStateChangedEventData>, ITransientDependency
    {
        public ILogger<RequestFormStateChangedEventHandler> Logger { get; set; }
        private IGuidGenerator _guidGenerator;
        private readonly IRequestFormManager _requestFormManager;
        private readonly IProductStockLockManager _productStockLockManager;

        public RequestFormStateChangedEventHandler(IGuidGenerator guidGenerator,
            IRequestFormManager requestFormManager,
            IProductStockLockManager productStockLockManager)
        {
            // Starts as a no-op logger, so warnings are dropped unless something assigns a real
            // logger to the public property.
            Logger = NullLogger<RequestFormStateChangedEventHandler>.Instance;
            _guidGenerator = guidGenerator;
            _requestFormManager = requestFormManager;
            _productStockLockManager = productStockLockManager;
        }

        [UnitOfWork]
        public virtual async Task HandleEventAsync(RequestFormStateChangedEventData eventData)
        {
            // The IsAutoCompleted check adds to MoveAsync's own type and state guards. Without it,
            // every move request reaching AddedToStock would be moved immediately.
            try
            {
                //移库审核通过自动入移库申请
                if (eventData.Entity.FormType == RequestFormType.MoveStore 
                    && eventData.NewState == RequestFormState.AddedToStock 
                    && eventData.Entity.IsAutoCompleted)
                {
                    await _requestFormManager.MoveAsync(eventData.Entity).ConfigureAwait(false);
                }
            }
            catch (System.Exception ex)
            {
                // Logging the warning and then the exception without rethrowing leaves the request
                // in AddedToStock, where MoveAsync can still be called again later.
                Logger.LogWarning($"移库申请审核通过，但是自动移库出现错误！");
                Logger.LogException(ex);
            }
            await Task.CompletedTask;
        }
    }
}
