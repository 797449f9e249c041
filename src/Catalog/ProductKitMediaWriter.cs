/*
 * Specializes the shared media writer for product kits. It passes the manager, entity writer,
 * media storage and logger factory to MediaWriter, and supplies only the link type used between a
 * product kit and its resources.
 */
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.InriverPmc.Import.Configuration;
using Prinerio.Storefront.Connector.Logging;
using inRiver.Remoting;
using inRiver.Remoting.Objects;
using System;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public class ProductKitMediaWriter<TEntryMediaDto, TProductKit, TResource> : MediaWriter
        <TEntryMediaDto, TProductKit, TResource>
        where TEntryMediaDto : IEntryMediaDto
        where TProductKit : BaseProductKitEntity
        where TResource : BaseResource, new()
    {
        private readonly IPmcConfiguration _pmcConfiguration;

        public ProductKitMediaWriter(
            IinRiverManager inRiverManager,
            IEntityWriter entityWriter,
            IMediaStorage mediaStorage,
            IStorefrontLoggerFactory storefrontLoggerFactory,
            IPmcConfiguration pmcConfiguration)
            : base(inRiverManager, entityWriter, mediaStorage, storefrontLoggerFactory)
        {
            _pmcConfiguration = pmcConfiguration ?? throw new ArgumentNullException(nameof(pmcConfiguration));
        }

        /// <summary>
        /// The same configured link type that ProductKitMediaTransformer returns, so the writer and
        /// the transformer agree on how kits link to resources.
        /// </summary>
        protected override LinkType EntityToResourceLinkType => _pmcConfiguration.ProductKitResourceLinkType;
    }
}
