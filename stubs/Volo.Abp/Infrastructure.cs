// Stand-in for ABP's Volo.Abp.BackgroundJobs.Abstractions, Volo.Abp.Caching, Volo.Abp.Settings and
// Volo.Abp.SettingManagement.Domain packages, which no registry serves: only the members this
// module calls. Jobs run in process, the cache stores in Microsoft.Extensions.Caching.Memory, and
// setting values come from configuration ("Settings:{name}") or the definitions' defaults.
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Volo.Abp.Domain;
using Volo.Abp.Modularity;
using Volo.Abp.Settings;
using Volo.Abp.Uow;

namespace Volo.Abp.BackgroundJobs
{
    public abstract class AsyncBackgroundJob<TArgs>
    {
        public ILogger<AsyncBackgroundJob<TArgs>> Logger { get; set; } = NullLogger<AsyncBackgroundJob<TArgs>>.Instance;

        public abstract Task ExecuteAsync(TArgs args);
    }

    public interface IBackgroundJobManager
    {
        Task<string> EnqueueAsync<TArgs>(TArgs args);
    }

    public class AbpBackgroundJobOptions
    {
        /// <summary>The job type for each argument type.</summary>
        public Dictionary<Type, Type> JobTypes { get; } = new();
    }

    /// <summary>Runs the job of the argument type once the current unit of work completes, or at once.</summary>
    public class InProcessBackgroundJobManager : IBackgroundJobManager
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IUnitOfWorkManager _unitOfWorkManager;
        private readonly AbpBackgroundJobOptions _options;

        public InProcessBackgroundJobManager(IServiceProvider serviceProvider, IUnitOfWorkManager unitOfWorkManager, IOptions<AbpBackgroundJobOptions> options)
        {
            _serviceProvider = serviceProvider;
            _unitOfWorkManager = unitOfWorkManager;
            _options = options.Value;
        }

        public async Task<string> EnqueueAsync<TArgs>(TArgs args)
        {
            if (!_options.JobTypes.TryGetValue(typeof(TArgs), out var jobType))
            {
                throw new AbpException($"No background job is registered for {typeof(TArgs).FullName}.");
            }

            var id = Guid.NewGuid().ToString("N");
            async Task RunAsync()
            {
                using var scope = _serviceProvider.CreateScope();
                await ((AsyncBackgroundJob<TArgs>)scope.ServiceProvider.GetRequiredService(jobType)).ExecuteAsync(args);
            }

            if (_unitOfWorkManager.Current != null)
            {
                _unitOfWorkManager.Current.OnCompleted(RunAsync);
            }
            else
            {
                await RunAsync();
            }

            return id;
        }
    }

    [DependsOn(typeof(AbpDddDomainModule))]
    public class AbpBackgroundJobsAbstractionsModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddSingleton<IBackgroundJobManager, InProcessBackgroundJobManager>();
        }

        public override void PostConfigureServices(ServiceConfigurationContext context)
        {
            var jobTypes = context.Services.Select(s => s.ImplementationType)
                .Where(t => t != null && !t.IsAbstract && !t.IsGenericTypeDefinition)
                .Select(t => (Job: t, Base: BaseJobType(t)))
                .Where(x => x.Base != null)
                .ToList();
            context.Services.Configure<AbpBackgroundJobOptions>(options =>
            {
                foreach (var (job, @base) in jobTypes)
                {
                    options.JobTypes[@base.GenericTypeArguments[0]] = job;
                }
            });
        }

        private static Type BaseJobType(Type type)
        {
            for (; type != null; type = type.BaseType)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(AsyncBackgroundJob<>))
                {
                    return type;
                }
            }

            return null;
        }
    }
}

namespace Volo.Abp.Caching
{
    public interface IDistributedCache<TCacheItem> where TCacheItem : class
    {
        Task<TCacheItem> GetOrAddAsync(string key, Func<Task<TCacheItem>> factory, CancellationToken token = default);

        Task RemoveAsync(string key, CancellationToken token = default);
    }

    /// <summary>A cache of one item type: its keys are kept apart from other item types'.</summary>
    public class DistributedCache<TCacheItem> : IDistributedCache<TCacheItem> where TCacheItem : class
    {
        private readonly IMemoryCache _memoryCache;

        public DistributedCache(IMemoryCache memoryCache) => _memoryCache = memoryCache;

        private static string NormalizeKey(string key) => $"{typeof(TCacheItem).FullName}:{key}";

        public async Task<TCacheItem> GetOrAddAsync(string key, Func<Task<TCacheItem>> factory, CancellationToken token = default)
        {
            if (_memoryCache.TryGetValue(NormalizeKey(key), out TCacheItem item))
            {
                return item;
            }

            item = await factory();
            _memoryCache.Set(NormalizeKey(key), item);
            return item;
        }

        public Task RemoveAsync(string key, CancellationToken token = default)
        {
            _memoryCache.Remove(NormalizeKey(key));
            return Task.CompletedTask;
        }
    }

    public class AbpCachingModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddMemoryCache();
            context.Services.AddSingleton(typeof(IDistributedCache<>), typeof(DistributedCache<>));
        }
    }
}

namespace Volo.Abp.Settings
{
    public class SettingDefinition
    {
        public string Name { get; }
        public string DefaultValue { get; set; }
        public bool IsVisibleToClients { get; set; }
        public bool IsInherited { get; set; }
        public bool IsEncrypted { get; set; }

        public SettingDefinition(string name, string defaultValue = null, bool isVisibleToClients = false, bool isInherited = true, bool isEncrypted = false)
        {
            Name = Check.NotNullOrWhiteSpace(name, nameof(name));
            DefaultValue = defaultValue;
            IsVisibleToClients = isVisibleToClients;
            IsInherited = isInherited;
            IsEncrypted = isEncrypted;
        }
    }

    public interface ISettingDefinitionContext
    {
        void Add(params SettingDefinition[] definitions);
    }

    public abstract class SettingDefinitionProvider : Volo.Abp.DependencyInjection.ITransientDependency
    {
        public abstract void Define(ISettingDefinitionContext context);
    }

    public class SettingDefinitionContext : ISettingDefinitionContext
    {
        public Dictionary<string, SettingDefinition> Definitions { get; } = new();

        public void Add(params SettingDefinition[] definitions)
        {
            foreach (var definition in definitions)
            {
                Definitions[definition.Name] = definition;
            }
        }
    }

    public class AbpSettingOptions
    {
        public List<Type> DefinitionProviders { get; } = new();
    }
}

namespace Volo.Abp.SettingManagement
{
    public interface ISettingManager
    {
        /// <summary>The value configured under "Settings:{name}", else (with fallback) the definition's default.</summary>
        Task<string> GetOrNullForCurrentTenantAsync(string name, bool fallback = true);
    }

    public class SettingManager : ISettingManager
    {
        private readonly IConfiguration _configuration;
        private readonly Lazy<Dictionary<string, SettingDefinition>> _definitions;

        public SettingManager(IConfiguration configuration, IServiceProvider serviceProvider, IOptions<AbpSettingOptions> options)
        {
            _configuration = configuration;
            _definitions = new Lazy<Dictionary<string, SettingDefinition>>(() =>
            {
                var context = new SettingDefinitionContext();
                foreach (var providerType in options.Value.DefinitionProviders)
                {
                    ((SettingDefinitionProvider)serviceProvider.GetRequiredService(providerType)).Define(context);
                }

                return context.Definitions;
            });
        }

        public Task<string> GetOrNullForCurrentTenantAsync(string name, bool fallback = true)
        {
            if (!_definitions.Value.TryGetValue(name, out var definition))
            {
                throw new AbpException($"Undefined setting: {name}");
            }

            var value = _configuration[$"Settings:{name}"];
            return Task.FromResult(value ?? (fallback ? definition.DefaultValue : null));
        }
    }

    public class AbpSettingManagementDomainModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddSingleton<ISettingManager, SettingManager>();
        }

        public override void PostConfigureServices(ServiceConfigurationContext context)
        {
            var providers = context.Services.Select(s => s.ImplementationType)
                .Where(t => t != null && !t.IsAbstract && typeof(SettingDefinitionProvider).IsAssignableFrom(t))
                .Distinct()
                .ToList();
            context.Services.Configure<AbpSettingOptions>(options => options.DefinitionProviders.AddIfNotContains(providers));
        }
    }
}
