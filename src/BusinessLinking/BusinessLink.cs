/*
 * Stores one link between a record of one type and a record of another, each held as a string key
 * with an enum type, plus optional titles and a code for display. BusinessLinkManager creates
 * these rows after first looking them up by the pair of keys. The two name properties turn the
 * enum types into readable text on each read.
 */
using Jalrinix.AbpExtensions.Core.Extensions;
using System;
using Volo.Abp;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SparePartManagement.BusinessLinking
{
    public class BusinessLink : AuditedAggregateRoot<Guid>, IMultiTenant
    {
        /// <summary>
        /// Parameterless constructor for materialising stored rows; code creates links through the
        /// public constructor.
        /// </summary>
        private BusinessLink()
        {
        }

        /// <summary>
        /// Only the id goes to the base class; titles, code and tenant are optional and stay null
        /// when omitted.
        /// </summary>
        public BusinessLink(Guid id, string entityId, BusinessLinkBusinessType entityType, string businessId, BusinessLinkBusinessType businessType,
            string entityTitle = null, string businessTitle = null, string businessCode = null, Guid? tenantId = null)
            : base(id)
        {
            EntityId = entityId;
            EntityType = entityType;

            BusinessId = businessId;
            BusinessType = businessType;

            EntityTitle = entityTitle;
            BusinessTitle = businessTitle;
            BusinessCode = businessCode;

            TenantId = tenantId;
        }

        public Guid? TenantId { get; set; }

        /// <summary>
        /// 主键可能是guid/int
        /// </summary>
        public string EntityId { get; set; }

        /// <summary>
        /// 实体类型
        /// </summary>
        public BusinessLinkBusinessType EntityType { get; set; }

        /// <summary>
        /// Computed on every read from EntityType through GetDescription, so it follows any later
        /// change to EntityType.
        /// </summary>
        public string EntityName
        {
            get
            {
                return EntityType.GetDescription(false, "--"); 
            }
        }        

        /// <summary>
        /// 主键的Title
        /// </summary>
        public string EntityTitle { get; set; }

        /// <summary>
        /// 主键可能是guid/int
        /// </summary>
        public string BusinessId { get; set; }

        /// <summary>
        /// 实体类型
        /// </summary>
        public BusinessLinkBusinessType BusinessType { get; set; }

        /// <summary>
        /// 其它表的Title
        /// </summary>
        public string BusinessTitle { get; set; }
        /// <summary>
        /// 其它表的单号
        /// </summary>
        public string BusinessCode { get; set; }

        /// <summary>
        /// Same as EntityName, but derived from BusinessType.
        /// </summary>
        public string BusinessName
        {
            get
            {
                return BusinessType.GetDescription(false, "--");
            }
        }
    }
}
