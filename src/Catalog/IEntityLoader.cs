/*
 * Bulk-loads PMC entities by unique field value or by numeric id at a chosen load level, returning
 * them in dictionaries with string or int keys.
 */
using inRiver.Remoting.Objects;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public interface IEntityLoader
    {
        IDictionary<string, Entity> LoadEntities(IEnumerable<string> ids, string uniqueFieldName, LoadLevel loadLevel);

        IDictionary<int, Entity> LoadEntities(IEnumerable<int> ids, LoadLevel loadLevel);
    }
}
