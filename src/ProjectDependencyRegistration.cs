/*
 * Registers this import's services with StructureMap: a singleton log message builder in the
 * global container, and in the module container the configuration manager, a remote connection
 * built from the outbound settings, and the default mapper, writer, change resolver, list value
 * manager, model configuration and loader, and the logging adapter as the extension log. Both
 * methods are virtual, so a project can override or extend the registrations.
 */
using System;
using Prinerio.Storefront.Connector.Bootstrapper;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.InriverPmc.Configuration;
using Prinerio.Storefront.Connector.InriverPmc.Import.Catalog;
using Prinerio.Storefront.Connector.InriverPmc.Import.Configuration;
using Prinerio.Storefront.Connector.InriverPmc.Import.Mapping;
using Prinerio.Storefront.Connector.InriverPmc.Import.Naming;
using inRiver.Remoting;
using inRiver.Remoting.Extension;
using StructureMap;

namespace Prinerio.Storefront.Connector.InriverPmc.Import
{
    public class ProjectDependencyRegistration : IProjectDependencyRegistration
    {
        public virtual void RegisterDependenciesInGlobalContainer(ConfigurationExpression configuration)
        {
            configuration.For<ILogMessageBuilder>().Singleton().Use<LogMessageBuilder>();
        }

        public virtual void RegisterDependenciesInModuleContainer(RegistrationContext context)
        {
            context.ConfigurationExpression.For<PmcConfigurationManager>().Use<PmcConfigurationManager>();
            // Settings are obtained through the configuration manager; no lifecycle is given here
            // or below, so StructureMap's default applies.
            context.ConfigurationExpression.For<IPmcOutboundSettings>().Use(c => c.GetInstance<PmcConfigurationManager>().GetPmcOutboundSettings());
            // The named factory opens the remote connection from the resolved settings' url, user
            // name, password and environment.
            context.ConfigurationExpression.For<IinRiverManager>().Use("RemoteManager factory", ctx =>
            {
                var s = ctx.GetInstance<IPmcOutboundSettings>();

                return RemoteManager.CreateInstance(s.Url, s.Username, s.Password, s.Environment);
            });
            context.ConfigurationExpression.For<IFieldNameResolver>().Use<DefaultFieldNameResolver>();
            context.ConfigurationExpression.For<IEntityMapper>().Use<DefaultEntityMapper>();
            context.ConfigurationExpression.For<IEntityWriter>().Use<DefaultEntityWriter>();
            context.ConfigurationExpression.For<IEntityChangeResolver>().Use<DefaultEntityChangeResolver>();
            context.ConfigurationExpression.For<ICvlManager>().Use<CvlManager>();
            context.ConfigurationExpression.For<IPmcConfiguration>().Use<PmcConfiguration>();
            context.ConfigurationExpression.For<IEntityLoader>().Use<EntityLoader>();
            context.ConfigurationExpression.For<IExtensionLog>().Use<InRiverLoggingAdapter>();

            // All three code resolver interfaces resolve to the same type; a project replaces them
            // by overriding this method.
            context.ConfigurationExpression.For<IProductCodeResolver>().Use<EmptyCodeResolver>();
            context.ConfigurationExpression.For<IVariationCodeResolver>().Use<EmptyCodeResolver>();
            context.ConfigurationExpression.For<IProductKitCodeResolver>().Use<EmptyCodeResolver>();
        }
    }
}
