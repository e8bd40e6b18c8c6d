// Stand-in for the Jalrinix.Abp.Trees package, which no registry serves: the tree contract of the
// module's category and store-area entities, and a repository over the in-memory stand-in whose
// insert places a node in its tree (Level and Code), and whose update moves a node that changed
// parent, with its descendants.
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Repositories.MemoryDb;
using Volo.Abp.Modularity;

namespace Jalrinix.Abp.Trees
{
    public interface ITree<T> : IEntity<Guid> where T : ITree<T>
    {
        /// <summary>The codes of the ancestors and of this node, joined with dots ("00001.00002").</summary>
        string Code { get; set; }

        /// <summary>1 for a root, the parent's level + 1 below it.</summary>
        int Level { get; set; }

        Guid? ParentId { get; set; }

        T Parent { get; set; }

        ICollection<T> Children { get; set; }

        string DisplayName { get; set; }

        int ChildrenCount { get; set; }
    }

    public interface ITreeRepository<T> : IRepository<T, Guid> where T : class, ITree<T>
    {
    }

    public class TreeRepository<T> : MemoryDbRepository<T, Guid>, ITreeRepository<T> where T : class, ITree<T>
    {
        public override async Task<T> InsertAsync(T entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            Place(entity, await FindParentAsync(entity, cancellationToken));
            return await base.InsertAsync(entity, autoSave, cancellationToken);
        }

        /// <summary>
        /// A node whose parent changed is placed under its new parent as an insert places it, and
        /// its descendants' Code and Level follow.
        /// </summary>
        public override async Task<T> UpdateAsync(T entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            var parent = await FindParentAsync(entity, cancellationToken);
            var placedUnder = entity.Code?.Contains('.') == true ? entity.Code[..entity.Code.LastIndexOf('.')] : null;
            if (entity.Code != null && placedUnder != parent?.Code)
            {
                var (oldCode, oldLevel) = (entity.Code, entity.Level);
                var descendants = Query<T>().Where(x => x.Code != null && x.Code.StartsWith(oldCode + ".")).ToList();
                Place(entity, parent);
                foreach (var node in descendants)
                {
                    node.Code = entity.Code + node.Code[oldCode.Length..];
                    node.Level += entity.Level - oldLevel;
                    await base.UpdateAsync(node, autoSave, cancellationToken);
                }
            }

            return await base.UpdateAsync(entity, autoSave, cancellationToken);
        }

        private async Task<T> FindParentAsync(T entity, CancellationToken cancellationToken) =>
            entity.ParentId.HasValue ? await FindAsync(entity.ParentId.Value, cancellationToken: cancellationToken) : null;

        private void Place(T entity, T parent)
        {
            var siblings = Query<T>().Where(x => x.ParentId == entity.ParentId && x.Id != entity.Id).Select(x => x.Code).ToList();
            var last = siblings.Select(c => int.TryParse(c?.Split('.').Last(), out var n) ? n : 0).DefaultIfEmpty(0).Max();
            var code = (last + 1).ToString("D5");

            entity.Level = parent == null ? 1 : parent.Level + 1;
            entity.Code = parent == null ? code : $"{parent.Code}.{code}";
        }
    }

    public class AbpTreesDomainModule : AbpModule
    {
    }
}
