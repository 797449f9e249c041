/*
 * Reports which fields of a mapped entity have changed, as PMC Field objects.
 */
using inRiver.Remoting.Objects;
using Prinerio.Storefront.Connector.InriverPmc.Import.Catalog;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.InriverPmc.Import
{
    public interface IEntityChangeResolver
    {
        IEnumerable<Field> GetChangedFields(BaseEntity baseEntity);
    }
}
