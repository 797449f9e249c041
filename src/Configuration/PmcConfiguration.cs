/*
 * Resolves the model's entity and link types by fixed ids, such as Product or ProductItem, for the
 * rest of the import. All entity types and all link types are each fetched once, on first use, and
 * kept in dictionaries keyed by id. Properties and lookups are virtual so a project can map other
 * ids.
 */
using Prinerio.Storefront.Connector.Extensions;
using inRiver.Remoting;
using inRiver.Remoting.Objects;
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Configuration
{
    public class PmcConfiguration : IPmcConfiguration
    {
        private readonly IinRiverManager _inRiverManager;
        private Dictionary<string, EntityType> _entityTypes;
        private Dictionary<string, LinkType> _linkTypes;

        public PmcConfiguration(IinRiverManager inRiverManager)
        {
            _inRiverManager = inRiverManager;
        }

        public virtual EntityType ProductEntityType => GetEntityType("Product");

        public virtual EntityType ItemEntityType => GetEntityType("Item");

        public virtual LinkType ProductItemLinkType => GetLinkType("ProductItem");

        /// <summary>
        /// An entity type, not a link type, looked up under the id ProductItemLinkType.
        /// </summary>
        public virtual EntityType ProductItemLinkEntityType => GetEntityType("ProductItemLinkType");

        public virtual EntityType ResourceEntityType => GetEntityType("Resource");

        public virtual LinkType ProductResourceLinkType => GetLinkType("ProductResource");

        public virtual LinkType ItemResourceLinkType => GetLinkType("ItemResource");

        public virtual EntityType ProductKitEntityType => GetEntityType("ProductKit");

        public virtual EntityType ProductKitGroupEntityType => GetEntityType("ProductKitGroup");

        public virtual LinkType ProductKitProductLinkType => GetLinkType("ProductKitProduct");

        public virtual LinkType ProductKitItemLinkType => GetLinkType("ProductKitItem");

        public virtual LinkType ProductKitResourceLinkType => GetLinkType("ProductKitResource");

        protected virtual EntityType GetEntityType(string entityType)
        {
            if (_entityTypes == null)
            {
                // ToDictionary throws if two returned types share an id.
                _entityTypes = _inRiverManager.ModelService.GetAllEntityTypes().ToDictionary(type => type.Id);
            }

            return _entityTypes.GetValueOrDefault(entityType);
        }

        protected virtual LinkType GetLinkType(string linkType)
        {
            // Link types load separately from entity types, on the first link type request.
            if (_linkTypes == null)
            {
                _linkTypes = _inRiverManager.ModelService.GetAllLinkTypes().ToDictionary(type => type.Id);
            }

            return _linkTypes.GetValueOrDefault(linkType);
        }
    }
}
