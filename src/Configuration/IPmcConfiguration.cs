/*
 * Supplies the PMC entity and link types the import writes against: products, items, resources,
 * product kits, and the product-item link with its optional link entity type.
 */
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Configuration
{
    public interface IPmcConfiguration
    {
        EntityType ProductEntityType { get; }

        EntityType ItemEntityType { get; }

        LinkType ProductResourceLinkType { get; }

        LinkType ItemResourceLinkType { get; }

        LinkType ProductItemLinkType { get; }

        /// <summary>
        /// ProductWriter creates a link entity for each new product-item link only when this is
        /// non-null.
        /// </summary>
        EntityType ProductItemLinkEntityType { get; }

        EntityType ResourceEntityType { get; }

        EntityType ProductKitEntityType { get; }

        EntityType ProductKitGroupEntityType { get; }

        LinkType ProductKitProductLinkType { get; }

        LinkType ProductKitItemLinkType { get; }

        LinkType ProductKitResourceLinkType { get; }
    }
}
