/*
 * Declares the spare part management domain module, the modules it depends on, and its service
 * configuration. ConfigureServices sets the code-generation prefixes and lengths for rooms and
 * spare parts. It then calls ConfigureEntityOperation to register operation-log rules for store
 * check forms and request forms. Finally it turns on distributed entity events for RequestForm,
 * carried as RequestFormEto.
 */
using Jalrinix.Abp.Trees;
using Jalrinix.AbpFlowable;
using Jalrinix.AuditLogging;
using Jalrinix.OperationLogging;
using Jalrinix.OperationLogging.Logging.Entities;
using Jalrinix.SparePartManagement.CodeGenerators;
using Jalrinix.SparePartManagement.RequestForms;
using Jalrinix.SparePartManagement.StoreCheckForms;
using Jalrinix.Utility.Enums;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.Caching;
using Volo.Abp.Domain;
using Volo.Abp.Domain.Entities.Events.Distributed;
using Volo.Abp.Modularity;
using Volo.Abp.SettingManagement;

namespace Jalrinix.SparePartManagement;
[DependsOn(
    typeof(AbpBackgroundJobsAbstractionsModule),
    typeof(AbpCachingModule),
    typeof(AbpTreesDomainModule),
    typeof(AbpDddDomainModule),
    typeof(SparePartManagementDomainSharedModule),
    typeof(AbpSettingManagementDomainModule),
    typeof(AbpFlowableDomainModule),
    typeof(AuditLoggingDomainModule),
    typeof(OperationLoggingDomainModule)
)]
public class SparePartManagementDomainModule : AbpModule
{
	public override void ConfigureServices(ServiceConfigurationContext context)
	{
        // Rooms and spare parts each get their own code prefix and length here, through
        // CodeGenerateOptions.
        Configure<CodeGenerateOptions>(options =>
        {
            options.RoomCodePrdfix = "S";
            options.RoomCodeLength = 2;
            options.SparePartCodePrdfix = "P";
            options.SparePartCodeLength = 5;
        });

        // Registers the create, update and delete log rules for StoreCheckForm and RequestForm.
        ConfigureEntityOperation();

        // 配置分布式实体事件
        Configure<AbpDistributedEntityEventOptions>(options =>
        {
            // AutoEventSelectors makes ABP publish distributed events when RequestForm entities
            // change, and EtoMappings tells it to send them as RequestFormEto, so the two entries
            // go together.
            options.AutoEventSelectors.Add<RequestForm>();
            options.EtoMappings.Add<RequestForm, RequestFormEto>();
        });
    }

    /// <summary>
    /// Each rule takes an action alias and an entity alias, which the lambdas read back as
    /// opt.ActionAlias and opt.EntityAlias. entityDescFunc builds the logged description, and
    /// stateFunc supplies the entity's state as enum description text.
    /// </summary>
    private void ConfigureEntityOperation()
    {
        Configure<EntityOperationLogOptions>(options =>
        {
            options.AddEntity<StoreCheckForm>(operations =>
            {
                // The description joins the two aliases, so creating a store check form logs
                // "发起盘点单". The state is the description of its Status value.
                operations.OnCreated<StoreCheckForm>("发起", "盘点单", entityDescFunc: (entity, opt) => $"{opt.ActionAlias}{opt.EntityAlias}", stateFunc: (entity, opt) => entity.Status.GetDescription());
                operations.OnUpdated<StoreCheckForm>("编辑", "盘点单", entityDescFunc: (entity, opt) => $"{opt.ActionAlias}{opt.EntityAlias}", stateFunc: (entity, opt) => entity.Status.GetDescription());
                operations.OnDeleted<StoreCheckForm>("删除", "盘点单", entityDescFunc: (entity, opt) => $"{opt.ActionAlias}{opt.EntityAlias}", stateFunc: (entity, opt) => entity.Status.GetDescription());
            });


            options.AddEntity<RequestForm>(operations =>
            {
                // One alias is shared by all three request form rules.
                var entityAlias = "申请单据";
                // Unlike store check forms, the description follows the action alias with the
                // description of the form's FormType, not the entity alias. The state is read from
                // State rather than Status.
                operations.OnCreated<RequestForm>("发起", entityAlias, entityDescFunc: (entity, opt) => $"{opt.ActionAlias}{entity.FormType.GetDescription()}", stateFunc: (entity, opt) => entity.State.GetDescription());
                operations.OnUpdated<RequestForm>("编辑", entityAlias, entityDescFunc: (entity, opt) => $"{opt.ActionAlias}{entity.FormType.GetDescription()}", stateFunc: (entity, opt) => entity.State.GetDescription());
                operations.OnDeleted<RequestForm>("删除", entityAlias, entityDescFunc: (entity, opt) => $"{opt.ActionAlias}{entity.FormType.GetDescription()}", stateFunc: (entity, opt) => entity.State.GetDescription());
            });
        });
    }
}
