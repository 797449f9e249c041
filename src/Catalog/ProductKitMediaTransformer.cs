/*
 * Specializes the shared media transformer for product kits. Every dependency is passed through to
 * MediaTransformer. This class supplies only the entity type and the entity-to-resource link type,
 * both read from the configuration, so media entries are handled against product kit entities and
 * linked to resources by the product kit resource link type.
 */
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.InriverPmc.Import.Configuration;
using Prinerio.Storefront.Connector.InriverPmc.Import.Mapping;
using Prinerio.Storefront.Connector.InriverPmc.Import.Naming;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using inRiver.Remoting.Objects;
using System;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public class ProductKitMediaTransformer<TEntryMediaDto, TProductKit, TResource> : MediaTransformer
        <TEntryMediaDto, TProductKit, TResource>
        where TEntryMediaDto : IEntryMediaDto
        where TProductKit : BaseProductKitEntity, new()
        where TResource : BaseResource, new()
    {
        private readonly IPmcConfiguration _pmcConfiguration;
        private readonly IProductKitCodeResolver _productKitCodeResolver;

        public ProductKitMediaTransformer(
            IPmcConfiguration pmcConfiguration,
            IFieldNameResolver fieldNameResolver,
            IPipelineSettings pipelineSettings,
            IEntityMapper entityMapper,
            IContentIdentifierHasher contentIdentifierHasher,
            IEnumerable<IMediaDownloader> mediaDownloaders,
            IMediaStorage mediaStorage,
            IStorefrontLoggerFactory storefrontLoggerFactory,
            ILogMessageBuilder logMessageBuilder,
            IProductKitCodeResolver productKitCodeResolver,
            IEntityLoader entityLoader)
            : base(
                pmcConfiguration,
                fieldNameResolver,
                pipelineSettings,
                entityMapper,
                contentIdentifierHasher,
                mediaDownloaders,
                mediaStorage,
                storefrontLoggerFactory,
                logMessageBuilder,
                entityLoader)
        {
            // Kept here because the two overrides below read it on each access.
            _pmcConfiguration = pmcConfiguration;

            // The product kit code resolver is required: construction fails with
            // ArgumentNullException when it is null.
            _productKitCodeResolver = productKitCodeResolver ??
                throw new ArgumentNullException(nameof(productKitCodeResolver));
        }

        /// <summary>
        /// Read from the configuration on every access rather than cached at construction.
        /// </summary>
        protected override EntityType EntityType => _pmcConfiguration.ProductKitEntityType;

        protected override LinkType EntityToResourceLinkType => _pmcConfiguration.ProductKitResourceLinkType;

        protected override string ResolveCode(TEntryMediaDto entryMediaDto)
        {
            return _productKitCodeResolver.Resolve(entryMediaDto.ProductCode);
        }
    }
}
