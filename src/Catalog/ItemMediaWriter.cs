/*
 * Attaches media to item entities by reusing the media-writing steps of MediaWriter, which
 * receives the manager, entity writer, media storage and logger factory unchanged. The only
 * item-specific choice is which link type joins an item to its resources, and that comes from the
 * PMC configuration.
 */
using inRiver.Remoting;
using inRiver.Remoting.Objects;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.InriverPmc.Import.Configuration;
using Prinerio.Storefront.Connector.Logging;
using System;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public class ItemMediaWriter<TEntryMediaDto, TItem, TResource> : MediaWriter<TEntryMediaDto, TItem, TResource>
        where TEntryMediaDto : IEntryMediaDto
        where TItem : BaseEntity
        where TResource : BaseResource, new()
    {
        private readonly IPmcConfiguration _pmcConfiguration;

        public ItemMediaWriter(
            IinRiverManager inRiverManager, 
            IEntityWriter entityWriter, 
            IMediaStorage mediaStorage, 
            IStorefrontLoggerFactory storefrontLoggerFactory, 
            IPmcConfiguration pmcConfiguration) : base(inRiverManager, entityWriter, mediaStorage, storefrontLoggerFactory)
        {
            _pmcConfiguration = pmcConfiguration ?? throw new ArgumentNullException(nameof(pmcConfiguration));
        }

        /// <summary>
        /// The configuration is read on every access rather than cached, so the link type always
        /// matches the configuration object's current ItemResourceLinkType.
        /// </summary>
        protected override LinkType EntityToResourceLinkType => _pmcConfiguration.ItemResourceLinkType;
    }
}
