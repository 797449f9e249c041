/*
 * Finds the unique field name of an entity type and resolves other field names within a type.
 */
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Naming
{
    public interface IFieldNameResolver
    {
        string GetUniqueFieldNameForEntityType(EntityType entityType);

        string GetFieldName(EntityType entityType, string fieldName);
    }
}
