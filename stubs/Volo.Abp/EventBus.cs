// Stand-in for ABP's Volo.Abp.EventBus package, which no registry serves: a local bus and a
// distributed bus that delivers in process (as ABP does with no broker). Handlers are the
// registered services that implement the handler interfaces; an event reaches the handlers of its
// own type and of its base types.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Uow;

namespace Volo.Abp.EventBus
{
    public interface IEventHandler
    {
    }

    public interface ILocalEventHandler<in TEvent> : IEventHandler
    {
        Task HandleEventAsync(TEvent eventData);
    }

    /// <summary>
    /// ABP's IEventBus also declares Subscribe and Unsubscribe methods; this stub only publishes,
    /// so handlers come solely from the registered handler types.
    /// </summary>
    public interface IEventBus
    {
        Task PublishAsync<TEvent>(TEvent eventData, bool onUnitOfWorkComplete = true) where TEvent : class;

        Task PublishAsync(Type eventType, object eventData, bool onUnitOfWorkComplete = true);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class EventNameAttribute : Attribute
    {
        public string Name { get; }

        public EventNameAttribute(string name) => Name = name;
    }

    public class AbpEventBusOptions
    {
        public List<Type> Handlers { get; } = new();
    }

    /// <summary>Finds and calls the handlers of one kind (local or distributed) for an event.</summary>
    public static class EventHandlerInvoker
    {
        public static bool IsHandler(Type type) =>
            type.GetInterfaces().Any(i => i.IsGenericType &&
                (i.GetGenericTypeDefinition() == typeof(ILocalEventHandler<>) || i.GetGenericTypeDefinition() == typeof(IDistributedEventHandler<>)));

        public static async Task InvokeAsync(IServiceProvider serviceProvider, IEnumerable<Type> handlerTypes, Type handlerInterface, object eventData)
        {
            var eventType = eventData.GetType();
            foreach (var handlerType in handlerTypes)
            {
                // Matching here is plain IsAssignableFrom, so a handler of
                // EntityCreatedEventData<BaseEntity> does not receive the event of a derived
                // entity; ABP also delivers those events through
                // IEventDataWithInheritableGenericArgument.
                var interfaces = handlerType.GetInterfaces()
                    .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == handlerInterface
                                && i.GenericTypeArguments[0].IsAssignableFrom(eventType))
                    .ToList();
                if (interfaces.Count == 0)
                {
                    continue;
                }

                using var scope = serviceProvider.CreateScope();
                var handler = scope.ServiceProvider.GetRequiredService(handlerType);
                foreach (var @interface in interfaces)
                {
                    try
                    {
                        await (Task)@interface.GetMethod("HandleEventAsync")!.Invoke(handler, new[] { eventData })!;
                    }
                    catch (TargetInvocationException ex) when (ex.InnerException != null)
                    {
                        // ABP runs every matching handler and then rethrows the single exception,
                        // or an AggregateException when there are several; here the first failure
                        // stops all handlers that have not yet run.
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    }
                }
            }
        }
    }

    /// <summary>What both buses share: queue into the current unit of work, else handle at once.</summary>
    public abstract class InProcessEventBusBase : IEventBus
    {
        protected IServiceProvider ServiceProvider { get; }
        private readonly AbpEventBusOptions _options;

        protected InProcessEventBusBase(IServiceProvider serviceProvider, IOptions<AbpEventBusOptions> options)
        {
            ServiceProvider = serviceProvider;
            _options = options.Value;
        }

        protected abstract bool IsDistributed { get; }

        public Task PublishAsync<TEvent>(TEvent eventData, bool onUnitOfWorkComplete = true) where TEvent : class =>
            PublishAsync(typeof(TEvent), eventData, onUnitOfWorkComplete);

        public virtual Task PublishAsync(Type eventType, object eventData, bool onUnitOfWorkComplete = true)
        {
            var uow = ServiceProvider.GetRequiredService<IUnitOfWorkManager>().Current;
            if (onUnitOfWorkComplete && uow != null)
            {
                uow.AddEvent(IsDistributed, eventData);
                return Task.CompletedTask;
            }

            var handlerInterface = IsDistributed ? typeof(IDistributedEventHandler<>) : typeof(ILocalEventHandler<>);
            return EventHandlerInvoker.InvokeAsync(ServiceProvider, _options.Handlers, handlerInterface, eventData);
        }
    }
}

namespace Volo.Abp.EventBus.Local
{
    public interface ILocalEventBus : IEventBus
    {
    }

    public class LocalEventBus : InProcessEventBusBase, ILocalEventBus
    {
        public LocalEventBus(IServiceProvider serviceProvider, IOptions<AbpEventBusOptions> options)
            : base(serviceProvider, options)
        {
        }

        protected override bool IsDistributed => false;
    }
}

namespace Volo.Abp.EventBus.Distributed
{
    public interface IDistributedEventHandler<in TEvent> : IEventHandler
    {
        Task HandleEventAsync(TEvent eventData);
    }

    public interface IDistributedEventBus : IEventBus
    {
    }

    /// <summary>Delivers distributed events to this application's own distributed handlers.</summary>
    public class LocalDistributedEventBus : InProcessEventBusBase, IDistributedEventBus
    {
        public LocalDistributedEventBus(IServiceProvider serviceProvider, IOptions<AbpEventBusOptions> options)
            : base(serviceProvider, options)
        {
        }

        protected override bool IsDistributed => true;
    }
}
