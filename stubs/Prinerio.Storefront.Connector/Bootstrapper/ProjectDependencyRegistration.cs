/*
 * Stand-in for the storefront connector framework (see README.md): how a module registers its
 * services in the host's StructureMap containers.
 */
using StructureMap;

namespace Prinerio.Storefront.Connector.Bootstrapper
{
    public interface IProjectDependencyRegistration
    {
        void RegisterDependenciesInGlobalContainer(ConfigurationExpression configuration);

        void RegisterDependenciesInModuleContainer(RegistrationContext context);
    }

    public class RegistrationContext
    {
        public RegistrationContext(ConfigurationExpression configurationExpression)
        {
            ConfigurationExpression = configurationExpression;
        }

        public ConfigurationExpression ConfigurationExpression { get; }
    }
}
