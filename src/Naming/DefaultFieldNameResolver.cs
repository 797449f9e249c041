/*
 * Builds field names by prefixing the entity type id: type Product with property Name gives
 * ProductName, and its unique field is ProductUniqueId.
 */
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Naming
{
    public class DefaultFieldNameResolver : IFieldNameResolver
    {
        public string GetUniqueFieldNameForEntityType(EntityType entityType)
        {
            return entityType.Id + "UniqueId";
        }

        public string GetFieldName(EntityType entityType, string fieldName)
        {
            return entityType.Id + fieldName;
        }
    }
}
