// Stand-in for ABP's Volo.Abp.Uow package, which no registry serves: explicit units of work that
// hold back the events published "on unit of work complete" and the work queued for after it.
// The in-memory storage writes at once, so there is nothing to commit or roll back.
using Microsoft.Extensions.DependencyInjection;

namespace Volo.Abp.Uow
{
    public interface IUnitOfWork : IDisposable
    {
        Guid Id { get; }

        void AddEvent(bool distributed, object eventData);

        void OnCompleted(Func<Task> handler);

        Task CompleteAsync(CancellationToken cancellationToken = default);
    }

    public interface IUnitOfWorkManager
    {
        IUnitOfWork Current { get; }

        IUnitOfWork Begin(bool requiresNew = false, bool isTransactional = false);
    }

    /// <summary>Method marker; the interceptor is not part of this stand-in, explicit units of work are.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Interface)]
    public class UnitOfWorkAttribute : Attribute
    {
        public bool? IsTransactional { get; set; }

        public UnitOfWorkAttribute()
        {
        }

        public UnitOfWorkAttribute(bool isTransactional)
        {
            IsTransactional = isTransactional;
        }
    }

    public class UnitOfWorkManager : IUnitOfWorkManager
    {
        private static readonly AsyncLocal<UnitOfWork> Ambient = new();

        private readonly Func<bool, object, Task> _publish;

        public UnitOfWorkManager(IServiceProvider serviceProvider)
        {
            // The buses queue into the units of work, so they are looked up when first needed.
            _publish = (distributed, eventData) => distributed
                ? serviceProvider.GetRequiredService<EventBus.Distributed.IDistributedEventBus>().PublishAsync(eventData, onUnitOfWorkComplete: false)
                : serviceProvider.GetRequiredService<EventBus.Local.LocalEventBus>().PublishAsync(eventData, onUnitOfWorkComplete: false);
        }

        /// <summary>The innermost unit of work that has not completed yet.</summary>
        public IUnitOfWork Current
        {
            get
            {
                var uow = Ambient.Value;
                while (uow is { IsCompleted: true })
                {
                    uow = uow.Outer;
                }

                return uow;
            }
        }

        public IUnitOfWork Begin(bool requiresNew = false, bool isTransactional = false)
        {
            var current = Current;
            if (current != null && !requiresNew)
            {
                return new ChildUnitOfWork(current);
            }

            var outer = Ambient.Value;
            var uow = new UnitOfWork(_publish, outer, () => Ambient.Value = outer);
            Ambient.Value = uow;
            return uow;
        }

        private class UnitOfWork : IUnitOfWork
        {
            private readonly Func<bool, object, Task> _publish;
            private readonly Action _restore;
            private readonly Queue<object> _localEvents = new();
            private readonly Queue<object> _distributedEvents = new();
            private readonly List<Func<Task>> _completedHandlers = new();
            private bool _disposed;

            public Guid Id { get; } = Guid.NewGuid();

            public UnitOfWork Outer { get; }

            public bool IsCompleted { get; private set; }

            public UnitOfWork(Func<bool, object, Task> publish, UnitOfWork outer, Action restore)
            {
                _publish = publish;
                Outer = outer;
                _restore = restore;
            }

            public void AddEvent(bool distributed, object eventData) =>
                (distributed ? _distributedEvents : _localEvents).Enqueue(eventData);

            public void OnCompleted(Func<Task> handler) => _completedHandlers.Add(handler);

            public async Task CompleteAsync(CancellationToken cancellationToken = default)
            {
                if (IsCompleted)
                {
                    throw new AbpException("This unit of work is already completed.");
                }

                // Handlers run inside this unit of work, so what they publish is handled here too.
                while (_localEvents.Count > 0 || _distributedEvents.Count > 0)
                {
                    var distributed = _localEvents.Count == 0;
                    await _publish(distributed, (distributed ? _distributedEvents : _localEvents).Dequeue());
                }

                IsCompleted = true;
                foreach (var handler in _completedHandlers)
                {
                    await handler();
                }
            }

            public void Dispose()
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                _restore();
            }
        }

        private class ChildUnitOfWork : IUnitOfWork
        {
            private readonly IUnitOfWork _parent;

            public ChildUnitOfWork(IUnitOfWork parent) => _parent = parent;

            public Guid Id => _parent.Id;

            public void AddEvent(bool distributed, object eventData) => _parent.AddEvent(distributed, eventData);

            public void OnCompleted(Func<Task> handler) => _parent.OnCompleted(handler);

            public Task CompleteAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;

            public void Dispose()
            {
            }
        }
    }
}
