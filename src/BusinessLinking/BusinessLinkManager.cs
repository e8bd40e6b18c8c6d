/*
 * Creates a business link only when none exists yet for the same entity key and business key, and
 * returns the existing row otherwise.
 */
using System;
using System.Threading.Tasks;

using Volo.Abp;
using Volo.Abp.Caching;
using Volo.Abp.Domain.Services;
using Volo.Abp.EventBus;
using Volo.Abp.Threading;
using Volo.Abp.Uow;

using Microsoft.Extensions.Logging;

namespace Jalrinix.SparePartManagement.BusinessLinking
{
    public class BusinessLinkManager : DomainService, IBusinessLinkManager
    {
        private readonly IBusinessLinkRepository _businessLinkRepository;
        public BusinessLinkManager(IBusinessLinkRepository businessLinkRepository)
        {
            _businessLinkRepository = businessLinkRepository;
        }

        /// <summary>
        /// Virtual so the UnitOfWork interception can apply, which runs the lookup and the insert
        /// in one unit of work. When a link with this entityId and businessId already exists, it is
        /// returned as is, even if the types, titles, code or tenant passed now differ. New rows
        /// are saved at once (the true argument). Any exception is logged and rethrown with throw;,
        /// which keeps its stack.
        /// </summary>
        [UnitOfWork]
        public virtual async Task<BusinessLink> CreateAsync(string entityId, BusinessLinkBusinessType entityType, string businessId, BusinessLinkBusinessType businessType, string entityTitle = null, string businessTitle = null, string businessCode = null, Guid? tenantId = null)
        {
            try
            {
                var entity = await _businessLinkRepository.FindAsync(entityId, businessId).ConfigureAwait(false);
                if (entity == null)
                {
                    entity = new BusinessLink(GuidGenerator.Create(), entityId, entityType, businessId, businessType, entityTitle, businessTitle, businessCode, tenantId);
                    entity = await _businessLinkRepository.InsertAsync(entity, true).ConfigureAwait(false);
                }
                return entity;
            }
            catch (Exception e)
            {
                Logger.LogWarning($"create BusinessLink error!");
                Logger.LogException(e);
                throw;
            }
        }
    }
}
