/*
 * Specializes the media writer for products by supplying the configured product resource link
 * type. CreateLink uses that type for every new link from a product to a resource.
 */
using System;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.InriverPmc.Import.Configuration;
using Prinerio.Storefront.Connector.Logging;
using inRiver.Remoting;
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
	public class ProductMediaWriter<TEntryMediaDto, TProduct, TResource> : MediaWriter<TEntryMediaDto, TProduct, TResource>
		where TEntryMediaDto : IEntryMediaDto
		where TProduct : BaseEntity
		where TResource : BaseResource, new()
	{
		private readonly IPmcConfiguration _pmcConfiguration;

		public ProductMediaWriter(
			IinRiverManager inRiverManager,
			IEntityWriter entityWriter,
			IMediaStorage mediaStorage,
			IStorefrontLoggerFactory storefrontLoggerFactory,
			IPmcConfiguration pmcConfiguration)
			: base(inRiverManager, entityWriter, mediaStorage, storefrontLoggerFactory)
		{
			// The configuration is read each time the link type is needed, so a null one is
			// rejected here at construction.
			_pmcConfiguration = pmcConfiguration ?? throw new ArgumentNullException(nameof(pmcConfiguration));
		}

		protected override LinkType EntityToResourceLinkType => _pmcConfiguration.ProductResourceLinkType;
	}
}
