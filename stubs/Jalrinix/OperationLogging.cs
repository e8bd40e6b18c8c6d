// Stand-in for the Jalrinix.OperationLogging package, which no registry serves: the options the
// module configures, and the work behind them: when a configured entity is created, updated or
// deleted, an operation-log record is stored, readable through IRepository<EntityOperationLog, Guid>.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus;
using Volo.Abp.Guids;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Timing;

namespace Jalrinix.OperationLogging.Logging.Entities
{
    public enum EntityOperationType
    {
        Created,
        Updated,
        Deleted
    }

    /// <summary>What the description and state functions receive besides the entity.</summary>
    public class EntityOperationOptions
    {
        public EntityOperationType OperationType { get; set; }

        public string ActionAlias { get; set; }

        public string EntityAlias { get; set; }

        public Func<object, EntityOperationOptions, string> EntityDescFunc { get; set; }

        public Func<object, EntityOperationOptions, string> StateFunc { get; set; }
    }

    public class EntityOperationConfiguration
    {
        public List<EntityOperationOptions> Operations { get; } = new();

        public void OnCreated<T>(string actionAlias, string entityAlias, Func<T, EntityOperationOptions, string> entityDescFunc = null, Func<T, EntityOperationOptions, string> stateFunc = null) =>
            On(EntityOperationType.Created, actionAlias, entityAlias, entityDescFunc, stateFunc);

        public void OnUpdated<T>(string actionAlias, string entityAlias, Func<T, EntityOperationOptions, string> entityDescFunc = null, Func<T, EntityOperationOptions, string> stateFunc = null) =>
            On(EntityOperationType.Updated, actionAlias, entityAlias, entityDescFunc, stateFunc);

        public void OnDeleted<T>(string actionAlias, string entityAlias, Func<T, EntityOperationOptions, string> entityDescFunc = null, Func<T, EntityOperationOptions, string> stateFunc = null) =>
            On(EntityOperationType.Deleted, actionAlias, entityAlias, entityDescFunc, stateFunc);

        private void On<T>(EntityOperationType type, string actionAlias, string entityAlias, Func<T, EntityOperationOptions, string> entityDescFunc, Func<T, EntityOperationOptions, string> stateFunc) =>
            Operations.Add(new EntityOperationOptions
            {
                OperationType = type,
                ActionAlias = actionAlias,
                EntityAlias = entityAlias,
                EntityDescFunc = entityDescFunc == null ? null : (entity, options) => entityDescFunc((T)entity, options),
                StateFunc = stateFunc == null ? null : (entity, options) => stateFunc((T)entity, options)
            });
    }

    public class EntityOperationLogOptions
    {
        public Dictionary<Type, EntityOperationConfiguration> Entities { get; } = new();

        public void AddEntity<T>(Action<EntityOperationConfiguration> configure) where T : IEntity
        {
            if (!Entities.TryGetValue(typeof(T), out var configuration))
            {
                Entities[typeof(T)] = configuration = new EntityOperationConfiguration();
            }

            configure(configuration);
        }
    }

    public class EntityOperationLog : Entity<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }
        public string EntityType { get; set; }
        public string EntityId { get; set; }
        public EntityOperationType OperationType { get; set; }
        public string Description { get; set; }
        public string State { get; set; }
        public DateTime Time { get; set; }

        public EntityOperationLog(Guid id) : base(id)
        {
        }
    }

    /// <summary>Sees every local event and logs the changes of the configured entities.</summary>
    public class EntityOperationLogEventHandler : ILocalEventHandler<object>, ITransientDependency
    {
        private readonly EntityOperationLogOptions _options;
        private readonly IRepository<EntityOperationLog, Guid> _repository;
        private readonly IGuidGenerator _guidGenerator;
        private readonly IClock _clock;
        private readonly ICurrentTenant _currentTenant;

        public EntityOperationLogEventHandler(IOptions<EntityOperationLogOptions> options, IRepository<EntityOperationLog, Guid> repository,
            IGuidGenerator guidGenerator, IClock clock, ICurrentTenant currentTenant)
        {
            _options = options.Value;
            _repository = repository;
            _guidGenerator = guidGenerator;
            _clock = clock;
            _currentTenant = currentTenant;
        }

        public async Task HandleEventAsync(object eventData)
        {
            var eventType = eventData.GetType();
            if (!eventType.IsGenericType || !_options.Entities.TryGetValue(eventType.GenericTypeArguments[0], out var configuration))
            {
                return;
            }

            var definition = eventType.GetGenericTypeDefinition();
            EntityOperationType? type = definition == typeof(EntityCreatedEventData<>) ? EntityOperationType.Created
                : definition == typeof(EntityUpdatedEventData<>) ? EntityOperationType.Updated
                : definition == typeof(EntityDeletedEventData<>) ? EntityOperationType.Deleted
                : null;
            var entity = (IEntity)eventType.GetProperty(nameof(EntityChangedEventData<object>.Entity))!.GetValue(eventData)!;
            foreach (var operation in configuration.Operations.Where(o => o.OperationType == type))
            {
                await _repository.InsertAsync(new EntityOperationLog(_guidGenerator.Create())
                {
                    TenantId = (entity as IMultiTenant)?.TenantId ?? _currentTenant.Id,
                    EntityType = entity.GetType().FullName,
                    EntityId = string.Join(",", entity.GetKeys()),
                    OperationType = operation.OperationType,
                    Description = operation.EntityDescFunc?.Invoke(entity, operation) ?? $"{operation.ActionAlias}{operation.EntityAlias}",
                    State = operation.StateFunc?.Invoke(entity, operation),
                    Time = _clock.Now
                });
            }
        }
    }
}

namespace Jalrinix.OperationLogging
{
    public class OperationLoggingDomainModule : AbpModule
    {
    }
}
