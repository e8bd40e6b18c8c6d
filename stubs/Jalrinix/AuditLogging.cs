// Stand-in for the Jalrinix.AuditLogging package (audit logging module), which no registry serves: only the members this module calls.
using Volo.Abp.Modularity;

namespace Jalrinix.AuditLogging
{
    public class AuditLoggingDomainModule : AbpModule
    {
    }
}
