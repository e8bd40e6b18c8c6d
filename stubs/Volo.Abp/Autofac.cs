// Stand-in for ABP's Volo.Abp.Autofac package, which no registry serves: UseAutofac() builds the
// application's services with the real Autofac container (Autofac and
// Autofac.Extensions.DependencyInjection), adding ABP's property injection: a public settable
// property of a resolvable service type is filled on the module's and the stand-ins' components.
using Autofac;
using Autofac.Core;
using Autofac.Core.Resolving.Pipeline;
using Autofac.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpAutofacApplicationCreationOptionsExtensions
    {
        public static void UseAutofac(this AbpApplicationCreationOptions options)
        {
            options.Services.AddSingleton<IServiceProviderFactory<ContainerBuilder>>(new AbpAutofacServiceProviderFactory());
        }
    }

    public class AbpAutofacServiceProviderFactory : IServiceProviderFactory<ContainerBuilder>
    {
        /// <summary>
        /// This stub adds only property injection. ABP's Autofac integration also wraps services in
        /// the dynamic-proxy interceptors that modules register, such as unit of work, and none are
        /// applied here.
        /// </summary>
        public ContainerBuilder CreateBuilder(IServiceCollection services)
        {
            var builder = new ContainerBuilder();
            builder.ComponentRegistryBuilder.Registered += (_, args) =>
            {
                var limitType = args.ComponentRegistration.Activator.LimitType;
                if (limitType.Namespace?.StartsWith("Microsoft.") == true || limitType.Namespace?.StartsWith("System.") == true)
                {
                    return;
                }

                args.ComponentRegistration.PipelineBuilding += (_, pipeline) =>
                    pipeline.Use(PipelinePhase.Activation, MiddlewareInsertionMode.EndOfPhase, (context, next) =>
                    {
                        next(context);
                        InjectProperties(context);
                    });
            };
            builder.Populate(services);
            return builder;
        }

        public IServiceProvider CreateServiceProvider(ContainerBuilder containerBuilder) =>
            new AutofacServiceProvider(containerBuilder.Build());

        private static void InjectProperties(ResolveRequestContext context)
        {
            var instance = context.Instance;
            if (instance == null || instance.GetType().IsDefined(typeof(DisablePropertyInjectionAttribute), true))
            {
                return;
            }

            foreach (var property in instance.GetType().GetProperties())
            {
                if (property.SetMethod?.IsPublic != true || property.GetIndexParameters().Length > 0
                    || property.PropertyType.IsValueType || property.PropertyType == typeof(string)
                    || property.IsDefined(typeof(DisablePropertyInjectionAttribute), true)
                    || !context.ComponentRegistry.IsRegistered(new TypedService(property.PropertyType)))
                {
                    continue;
                }

                property.SetValue(instance, context.Resolve(property.PropertyType));
            }
        }
    }
}
