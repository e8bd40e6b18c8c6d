// Stand-in for ABP's Volo.Abp.Ddd.Domain package (entities, aggregate roots, auditing base classes
// and entity events), which no registry serves: only the members this module calls.
using System.Collections.ObjectModel;
using Volo.Abp.Domain.Entities;

namespace Volo.Abp.Domain.Entities
{
    public interface IEntity
    {
        object[] GetKeys();
    }

    public interface IEntity<TKey> : IEntity
    {
        TKey Id { get; }
    }

    public interface IHasConcurrencyStamp
    {
        string ConcurrencyStamp { get; set; }
    }

    /// <summary>
    /// ABP's interface also declares GetDistributedEvents and ClearDistributedEvents, and its
    /// GetLocalEvents returns DomainEventRecord entries rather than the raw event objects; this
    /// stub tracks local events only.
    /// </summary>
    public interface IGeneratesDomainEvents
    {
        IEnumerable<object> GetLocalEvents();
        void ClearLocalEvents();
    }

    [Serializable]
    public abstract class Entity : IEntity
    {
        public abstract object[] GetKeys();

        public override string ToString() => $"[ENTITY: {GetType().Name}] Keys = {string.Join(", ", GetKeys())}";
    }

    [Serializable]
    public abstract class Entity<TKey> : Entity, IEntity<TKey>
    {
        public virtual TKey Id { get; protected set; }

        protected Entity()
        {
        }

        protected Entity(TKey id)
        {
            Id = id;
        }

        public override object[] GetKeys() => new object[] { Id };

        public override string ToString() => $"[ENTITY: {GetType().Name}] Id = {Id}";
    }

    /// <summary>
    /// Unlike ABP's AggregateRoot, this one has no ExtraProperties dictionary (ABP's also
    /// implements IHasExtraProperties) and no AddDistributedEvent, so distributed events cannot be
    /// queued on the entity.
    /// </summary>
    [Serializable]
    public abstract class AggregateRoot<TKey> : Entity<TKey>, IHasConcurrencyStamp, IGeneratesDomainEvents
    {
        private readonly Collection<object> _localEvents = new();

        public virtual string ConcurrencyStamp { get; set; } = Guid.NewGuid().ToString("N");

        protected AggregateRoot()
        {
        }

        protected AggregateRoot(TKey id) : base(id)
        {
        }

        protected virtual void AddLocalEvent(object eventData) => _localEvents.Add(eventData);

        public virtual IEnumerable<object> GetLocalEvents() => _localEvents.ToList();

        public virtual void ClearLocalEvents() => _localEvents.Clear();
    }

    public class EntityNotFoundException : AbpException
    {
        public Type EntityType { get; set; }

        public object Id { get; set; }

        public EntityNotFoundException(Type entityType, object id = null)
            : base(id == null
                ? $"There is no such an entity. Entity type: {entityType.FullName}"
                : $"There is no such an entity. Entity type: {entityType.FullName}, id: {id}")
        {
            EntityType = entityType;
            Id = id;
        }
    }
}

namespace Volo.Abp.Domain.Entities.Auditing
{
    using Volo.Abp.Auditing;

    [Serializable]
    public abstract class AuditedEntity<TKey> : Entity<TKey>, IHasCreationTime, IHasModificationTime
    {
        public virtual DateTime CreationTime { get; protected set; }
        public virtual Guid? CreatorId { get; protected set; }
        public virtual DateTime? LastModificationTime { get; set; }
        public virtual Guid? LastModifierId { get; set; }

        protected AuditedEntity()
        {
        }

        protected AuditedEntity(TKey id) : base(id)
        {
        }
    }

    [Serializable]
    public abstract class FullAuditedEntity<TKey> : AuditedEntity<TKey>, IHasDeletionTime
    {
        public virtual bool IsDeleted { get; set; }
        public virtual Guid? DeleterId { get; set; }
        public virtual DateTime? DeletionTime { get; set; }

        protected FullAuditedEntity()
        {
        }

        protected FullAuditedEntity(TKey id) : base(id)
        {
        }
    }

    [Serializable]
    public abstract class AuditedAggregateRoot<TKey> : AggregateRoot<TKey>, IHasCreationTime, IHasModificationTime
    {
        public virtual DateTime CreationTime { get; protected set; }
        public virtual Guid? CreatorId { get; protected set; }
        public virtual DateTime? LastModificationTime { get; set; }
        public virtual Guid? LastModifierId { get; set; }

        protected AuditedAggregateRoot()
        {
        }

        protected AuditedAggregateRoot(TKey id) : base(id)
        {
        }
    }

    [Serializable]
    public abstract class FullAuditedAggregateRoot<TKey> : AuditedAggregateRoot<TKey>, IHasDeletionTime
    {
        public virtual bool IsDeleted { get; set; }
        public virtual Guid? DeleterId { get; set; }
        public virtual DateTime? DeletionTime { get; set; }

        protected FullAuditedAggregateRoot()
        {
        }

        protected FullAuditedAggregateRoot(TKey id) : base(id)
        {
        }
    }
}

namespace Volo.Abp.Domain.Entities.Events
{
    [Serializable]
    public class EntityEventData<TEntity>
    {
        public TEntity Entity { get; }

        public EntityEventData(TEntity entity)
        {
            Entity = entity;
        }
    }

    [Serializable]
    public class EntityChangedEventData<TEntity> : EntityEventData<TEntity>
    {
        public EntityChangedEventData(TEntity entity) : base(entity)
        {
        }
    }

    [Serializable]
    public class EntityCreatedEventData<TEntity> : EntityChangedEventData<TEntity>
    {
        public EntityCreatedEventData(TEntity entity) : base(entity)
        {
        }
    }

    [Serializable]
    public class EntityUpdatedEventData<TEntity> : EntityChangedEventData<TEntity>
    {
        public EntityUpdatedEventData(TEntity entity) : base(entity)
        {
        }
    }

    [Serializable]
    public class EntityDeletedEventData<TEntity> : EntityChangedEventData<TEntity>
    {
        public EntityDeletedEventData(TEntity entity) : base(entity)
        {
        }
    }
}

namespace Volo.Abp.Domain.Entities.Events.Distributed
{
    [Serializable]
    public class EntityCreatedEto<TEntityEto>
    {
        public TEntityEto Entity { get; set; }

        public EntityCreatedEto(TEntityEto entity) => Entity = entity;
    }

    [Serializable]
    public class EntityUpdatedEto<TEntityEto>
    {
        public TEntityEto Entity { get; set; }

        public EntityUpdatedEto(TEntityEto entity) => Entity = entity;
    }

    [Serializable]
    public class EntityDeletedEto<TEntityEto>
    {
        public TEntityEto Entity { get; set; }

        public EntityDeletedEto(TEntityEto entity) => Entity = entity;
    }

    /// <summary>
    /// Which entity types publish distributed created/updated/deleted events, and the Eto type each
    /// one is mapped to (by copying the properties of the same name).
    /// </summary>
    public class AbpDistributedEntityEventOptions
    {
        public EntitySelectorList AutoEventSelectors { get; } = new();

        /// <summary>
        /// ABP's EtoMappingDictionary keeps, for each entity type, an item holding the Eto type and
        /// an optional object-mapping context type; this stub keeps only the Eto type.
        /// </summary>
        public EtoMappingDictionary EtoMappings { get; } = new();
    }

    public class EntitySelectorList : List<Type>
    {
        public void Add<TEntity>() where TEntity : IEntity => Add(typeof(TEntity));

        public bool IsMatch(Type entityType) => this.Any(t => t.IsAssignableFrom(entityType));
    }

    public class EtoMappingDictionary : Dictionary<Type, Type>
    {
        public void Add<TEntity, TEntityEto>() where TEntity : IEntity => this[typeof(TEntity)] = typeof(TEntityEto);
    }
}

namespace Volo.Abp.Auditing
{
    public interface IHasCreationTime
    {
        DateTime CreationTime { get; }
    }

    public interface IHasModificationTime
    {
        DateTime? LastModificationTime { get; set; }
    }

    public interface IHasDeletionTime : ISoftDelete
    {
        DateTime? DeletionTime { get; set; }
    }
}
