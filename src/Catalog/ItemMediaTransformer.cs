/*
 * Specializes the media transformer for items. Records are matched to item entities by passing
 * their ProductCode through the variation code resolver, and resources are linked with the
 * configured item resource link type. A paging size of 1 makes every record load its own item and
 * that item's linked resources.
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
	public class ItemMediaTransformer<TEntryMediaDto, TItem, TResource> : MediaTransformer<TEntryMediaDto, TItem, TResource>
		where TEntryMediaDto : IEntryMediaDto
		where TItem : BaseEntity, new()
		where TResource : BaseResource, new()
	{
		private readonly IPmcConfiguration _pmcConfiguration;
		private readonly IVariationCodeResolver _variationCodeResolver;

		public ItemMediaTransformer(
			IPmcConfiguration pmcConfiguration,
			IFieldNameResolver fieldNameResolver,
			IPipelineSettings pipelineSettings,
			IEntityMapper entityMapper,
			IContentIdentifierHasher contentIdentifierHasher,
			IEnumerable<IMediaDownloader> mediaDownloaders,
			IMediaStorage mediaStorage,
			IStorefrontLoggerFactory storefrontLoggerFactory,
			ILogMessageBuilder logMessageBuilder,
			IVariationCodeResolver variationCodeResolver,
			IEntityLoader entityLoader)
			: base(pmcConfiguration, fieldNameResolver, pipelineSettings, entityMapper, contentIdentifierHasher, mediaDownloaders, mediaStorage, storefrontLoggerFactory, logMessageBuilder, entityLoader)
		{
			// Left unchecked here because the base constructor has already rejected a null
			// configuration.
			_pmcConfiguration = pmcConfiguration;
			// A null variation code resolver throws here, after all base constructor checks have
			// passed.
			_variationCodeResolver = variationCodeResolver ?? throw new ArgumentNullException(nameof(variationCodeResolver));
		}

		protected override int PagingSize => 1;

		protected override EntityType EntityType => _pmcConfiguration.ItemEntityType;

		protected override LinkType EntityToResourceLinkType => _pmcConfiguration.ItemResourceLinkType;

		protected override string ResolveCode(TEntryMediaDto entryMediaDto)
		{
			// Items are found by the resolved variation code, not the raw ProductCode; the result
			// is matched against the item type's unique field.
			return _variationCodeResolver.Resolve(entryMediaDto.ProductCode);
		}
	}
}
