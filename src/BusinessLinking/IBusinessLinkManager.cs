/*
 * Contract for the domain service that returns the link for an entity key and business key,
 * creating it when absent; the optional titles, code and tenant default to null.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.Domain.Services;

namespace Jalrinix.SparePartManagement.BusinessLinking
{
    public interface IBusinessLinkManager : IDomainService
    {
        Task<BusinessLink> CreateAsync(string entityId, BusinessLinkBusinessType entityType, string businessId, BusinessLinkBusinessType businessType, string entityTitle = null, string businessTitle = null, string businessCode = null, Guid? tenantId = null);
    }
}
