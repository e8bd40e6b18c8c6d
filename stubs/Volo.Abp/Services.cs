// Stand-in for ABP's Volo.Abp.MultiTenancy, Volo.Abp.Data, Volo.Abp.Guids, Volo.Abp.Timing,
// Volo.Abp.Specifications and the domain-service part of Volo.Abp.Ddd.Domain, which no registry
// serves: only the members this module calls.
using System.Collections.Concurrent;
using System.Linq.Expressions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Guids;
using Volo.Abp.Linq;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Timing;

namespace Volo.Abp.MultiTenancy
{
    public interface IMultiTenant
    {
        Guid? TenantId { get; }
    }

    public interface ICurrentTenant
    {
        Guid? Id { get; }

        bool IsAvailable { get; }

        IDisposable Change(Guid? id, string name = null);
    }

    /// <summary>The tenant of the current flow of execution; null is the host.</summary>
    public class CurrentTenant : ICurrentTenant
    {
        private static readonly AsyncLocal<Guid?> Current = new();

        public Guid? Id => Current.Value;

        public bool IsAvailable => Id.HasValue;

        /// <summary>
        /// The name argument is dropped here, so only the id changes; ABP's CurrentTenant keeps the
        /// name as well and gives it back through its Name property.
        /// </summary>
        public IDisposable Change(Guid? id, string name = null)
        {
            var parent = Current.Value;
            Current.Value = id;
            return new DisposeAction(() => Current.Value = parent);
        }
    }

    /// <summary>Marks an entity, a property or a method that is not filtered by tenant.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Property)]
    public class IgnoreMultiTenancyAttribute : Attribute
    {
    }
}

namespace Volo.Abp.Data
{
    public interface IDataFilter
    {
        IDisposable Disable<TFilter>() where TFilter : class;

        IDisposable Enable<TFilter>() where TFilter : class;

        bool IsEnabled<TFilter>() where TFilter : class;
    }

    /// <summary>Turns the soft-delete and tenant filters of queries off and on for a flow.</summary>
    public class DataFilter : IDataFilter
    {
        private static readonly AsyncLocal<Dictionary<Type, bool>> States = new();

        public IDisposable Disable<TFilter>() where TFilter : class => Set(typeof(TFilter), false);

        public IDisposable Enable<TFilter>() where TFilter : class => Set(typeof(TFilter), true);

        public bool IsEnabled<TFilter>() where TFilter : class => IsEnabled(typeof(TFilter));

        /// <summary>
        /// A filter with no state set in this flow counts as enabled; ABP's DataFilter first takes
        /// the default state from AbpDataFilterOptions, which this stub never reads.
        /// </summary>
        public static bool IsEnabled(Type filter) =>
            States.Value == null || !States.Value.TryGetValue(filter, out var enabled) || enabled;

        private static IDisposable Set(Type filter, bool enabled)
        {
            var parent = States.Value;
            States.Value = new Dictionary<Type, bool>(parent ?? new Dictionary<Type, bool>()) { [filter] = enabled };
            return new DisposeAction(() => States.Value = parent);
        }
    }

    public class AbpDbConcurrencyException : AbpException
    {
        public AbpDbConcurrencyException(string message) : base(message)
        {
        }
    }

    public static class ConcurrencyStampExtensions
    {
        /// <summary>Takes the stamp a client read with the entity, so a stale one fails on update.</summary>
        public static void SetConcurrencyStampIfNotNull(this IHasConcurrencyStamp entity, string concurrencyStamp)
        {
            if (!concurrencyStamp.IsNullOrEmpty())
            {
                entity.ConcurrencyStamp = concurrencyStamp;
            }
        }
    }
}

namespace Volo.Abp.Guids
{
    public interface IGuidGenerator
    {
        Guid Create();
    }

    public class SimpleGuidGenerator : IGuidGenerator
    {
        public Guid Create() => Guid.NewGuid();
    }
}

namespace Volo.Abp.Timing
{
    public interface IClock
    {
        DateTime Now { get; }
    }

    public class Clock : IClock
    {
        public DateTime Now => DateTime.Now;
    }
}

namespace Volo.Abp.Linq
{
    public interface IAsyncQueryableExecuter
    {
        Task<T> FirstOrDefaultAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default);

        Task<int> CountAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default);

        Task<decimal> SumAsync(IQueryable<decimal> queryable, CancellationToken cancellationToken = default);

        Task<List<T>> ToListAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default);
    }

    /// <summary>Runs the queries of the in-memory storage, which have nothing to wait for.</summary>
    public class AsyncQueryableExecuter : IAsyncQueryableExecuter
    {
        /// <summary>
        /// These run the query at once on the calling thread and ignore the cancellation token;
        /// ABP's executer hands the query to the provider's own async execution.
        /// </summary>
        public Task<T> FirstOrDefaultAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default) =>
            Task.FromResult(queryable.FirstOrDefault());

        public Task<int> CountAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default) =>
            Task.FromResult(queryable.Count());

        public Task<decimal> SumAsync(IQueryable<decimal> queryable, CancellationToken cancellationToken = default) =>
            Task.FromResult(queryable.Sum());

        public Task<List<T>> ToListAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default) =>
            Task.FromResult(queryable.ToList());
    }
}

namespace Volo.Abp.Specifications
{
    public interface ISpecification<T>
    {
        bool IsSatisfiedBy(T obj);

        Expression<Func<T, bool>> ToExpression();
    }

    public abstract class Specification<T> : ISpecification<T>
    {
        public virtual bool IsSatisfiedBy(T obj) => ToExpression().Compile()(obj);

        public abstract Expression<Func<T, bool>> ToExpression();

        public static implicit operator Expression<Func<T, bool>>(Specification<T> specification) => specification.ToExpression();
    }
}

namespace Volo.Abp.Domain.Services
{
    public interface IDomainService : ITransientDependency
    {
    }

    /// <summary>Base of the managers: the services they use, resolved on first use.</summary>
    public abstract class DomainService : IDomainService
    {
        public IAbpLazyServiceProvider LazyServiceProvider { get; set; }

        protected IClock Clock => LazyServiceProvider.LazyGetRequiredService<IClock>();

        protected IGuidGenerator GuidGenerator => LazyServiceProvider.LazyGetRequiredService<IGuidGenerator>();

        protected ICurrentTenant CurrentTenant => LazyServiceProvider.LazyGetRequiredService<ICurrentTenant>();

        protected IAsyncQueryableExecuter AsyncExecuter => LazyServiceProvider.LazyGetRequiredService<IAsyncQueryableExecuter>();

        protected ILoggerFactory LoggerFactory => LazyServiceProvider.LazyGetRequiredService<ILoggerFactory>();

        protected ILogger Logger => LazyServiceProvider.LazyGetService<ILogger>(_ => LoggerFactory?.CreateLogger(GetType().FullName) ?? NullLogger.Instance);
    }
}

namespace Volo.Abp.Domain
{
    using Microsoft.Extensions.Options;
    using Volo.Abp.Data;
    using Volo.Abp.Domain.Entities.Events.Distributed;
    using Volo.Abp.EventBus;
    using Volo.Abp.EventBus.Distributed;
    using Volo.Abp.EventBus.Local;
    using Volo.Abp.Modularity;
    using Volo.Abp.Uow;

    /// <summary>
    /// Registers the domain layer's services: tenant, data filters, ids, clock, query execution,
    /// units of work and the in-process event buses with the handlers found among the services.
    /// </summary>
    public class AbpDddDomainModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            var services = context.Services;
            services.AddSingleton<ICurrentTenant, CurrentTenant>();
            services.AddSingleton<IDataFilter, DataFilter>();
            // Ids here are plain random Guid.NewGuid values, while ABP's default IGuidGenerator
            // makes sequential ones.
            services.AddSingleton<IGuidGenerator, SimpleGuidGenerator>();
            services.AddSingleton<IClock, Clock>();
            services.AddSingleton<IAsyncQueryableExecuter, AsyncQueryableExecuter>();
            services.AddSingleton<IUnitOfWorkManager, UnitOfWorkManager>();
            services.AddSingleton<LocalEventBus>();
            services.AddSingleton<ILocalEventBus>(sp => sp.GetRequiredService<LocalEventBus>());
            services.AddSingleton<IDistributedEventBus, LocalDistributedEventBus>();
            services.AddOptions<AbpDistributedEntityEventOptions>();
        }

        public override void PostConfigureServices(ServiceConfigurationContext context)
        {
            var handlerTypes = context.Services
                .Select(s => s.ImplementationType ?? s.ImplementationInstance?.GetType())
                .Where(t => t != null && !t.IsAbstract && !t.IsGenericTypeDefinition && EventHandlerInvoker.IsHandler(t))
                .Distinct()
                .ToList();
            context.Services.Configure<AbpEventBusOptions>(options => options.Handlers.AddIfNotContains(handlerTypes));
        }
    }
}
