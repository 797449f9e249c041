/*
 * Collects one import unit's entities, the links wanted between them, and the link types whose
 * existing links the writer may delete.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public class EntitiesAndLinks
    {
        public HashSet<BaseEntity> Entities { get; } = new HashSet<BaseEntity>();
        public HashSet<EntityLink> Links { get; } = new HashSet<EntityLink>();
        public HashSet<string> OwnedLinkTypeIds { get; } = new HashSet<string>();
    }
}
