/*
 * Specializes the media transformer for products. Records are matched to product entities through
 * the product code resolver, and resources are linked through the configured product resource link
 * type. A paging size of 1 puts each record in its own chunk, so every record triggers its own
 * load of the product and its linked resources.
 */
using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.InriverPmc.Import.Configuration;
using Prinerio.Storefront.Connector.InriverPmc.Import.Mapping;
using Prinerio.Storefront.Connector.InriverPmc.Import.Naming;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using inRiver.Remoting.Objects;
using log4net;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
	public class ProductMediaTransformer<TEntryMediaDto, TProduct, TResource> : MediaTransformer<TEntryMediaDto, TProduct, TResource>
		where TEntryMediaDto : IEntryMediaDto
		where TProduct : BaseEntity, new()
		where TResource : BaseResource, new()
	{
		private readonly IPmcConfiguration _pmcConfiguration;
		private readonly IProductCodeResolver _productCodeResolver;

		public ProductMediaTransformer(
			IPmcConfiguration pmcConfiguration,
			IFieldNameResolver fieldNameResolver,
			IPipelineSettings pipelineSettings,
			IEntityMapper entityMapper,
			IContentIdentifierHasher contentIdentifierHasher,
			IEnumerable<IMediaDownloader> mediaDownloaders,
			IMediaStorage mediaStorage,
			IStorefrontLoggerFactory storefrontLoggerFactory,
			ILogMessageBuilder logMessageBuilder,
			IProductCodeResolver productCodeResolver,
			IEntityLoader entityLoader)
			: base(pmcConfiguration, fieldNameResolver, pipelineSettings, entityMapper, contentIdentifierHasher, mediaDownloaders, mediaStorage, storefrontLoggerFactory, logMessageBuilder, entityLoader)
		{
			// Not null-checked here because the base constructor has already thrown on a null
			// configuration before this body runs.
			_pmcConfiguration = pmcConfiguration;
			_productCodeResolver = productCodeResolver ?? throw new ArgumentNullException(nameof(productCodeResolver));
		}

		protected override int PagingSize => 1;

		protected override EntityType EntityType => _pmcConfiguration.ProductEntityType;

		protected override LinkType EntityToResourceLinkType => _pmcConfiguration.ProductResourceLinkType;

		protected override string ResolveCode(TEntryMediaDto entryMediaDto)
		{
			// The record's ProductCode goes through the resolver, and the result is matched
			// against the product type's unique field.
			return _productCodeResolver.Resolve(entryMediaDto.ProductCode);
		}
	}
}
