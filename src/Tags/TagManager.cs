/*
 * Domain service that creates tags with generated ids and updates an existing tag's name and usage
 * count through the tag repository.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Domain.Services;

namespace Jalrinix.SparePartManagement.Tags
{
    /// <summary>
    /// 标签管理器
    /// </summary>
    public class TagManager : DomainService
    {
        private readonly ITagRepository _tagRepository;

        public TagManager(ITagRepository tagRepository)
        {
            _tagRepository = tagRepository;
        }

        public async Task<Tag> CreateAsync(int usageCount, string name = null)
        {
            var tag = new Tag(GuidGenerator.Create(), usageCount, name);
            // Inserted without asking for an immediate save, unlike supplier creation, so writing
            // waits for the surrounding unit of work.
            return await _tagRepository.InsertAsync(tag).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns null for an unknown id; otherwise both fields are replaced, and an omitted name
        /// is stored as null without the constructor's checks.
        /// </summary>
        public async Task<Tag> UpdateAsync(Guid id, int usageCount, string name = null)
        {
            var query = (await _tagRepository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.Id == id);
            var tag = await AsyncExecuter.FirstOrDefaultAsync(query).ConfigureAwait(false);
            if (tag == null)
            {
                return null;
            }
            tag.UsageCount = usageCount;
            tag.Name = name;

            return await _tagRepository.UpdateAsync(tag).ConfigureAwait(false);
        }
    }
}
