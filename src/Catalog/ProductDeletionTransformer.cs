/*
 * Turns product deletion records into products paired with their items, so that each product can
 * be removed together with its variants. Transform records the language and profiling item,
 * resolves the product unique field name, then chunks the records. Each chunk loads the named
 * products with their links, follows the product-item links to collect item ids, and loads those
 * items. It then hands each record and both lookups to the per-record Transform overload. Records
 * for which that overload returns null are left out of the output.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.Settings;
using Prinerio.Storefront.Connector.InriverPmc.Import.Configuration;
using Prinerio.Storefront.Connector.InriverPmc.Import.Mapping;
using Prinerio.Storefront.Connector.InriverPmc.Import.Naming;
using Prinerio.Storefront.Connector.Logging;
using inRiver.Remoting.Objects;
using log4net;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public class ProductDeletionTransformer<TProductDeletionDto, TProduct, TItem> : ITransformer<TProductDeletionDto, ProductWithItems<TProduct, TItem>>
        where TProductDeletionDto : IProductDeletionDto
        where TProduct : BaseEntity, new()
        where TItem : BaseEntity, new()
    {
        private readonly IPipelineSettings _pipelineSettings;
        private readonly IEntityMapper _entityMapper;
        private readonly IFieldNameResolver _fieldNameResolver;
        private readonly ILogMessageBuilder _logMessageBuilder;
        private readonly PmcConfiguration _pmcConfiguration;
        private readonly IProductCodeResolver _productCodeResolver;
        private readonly IEntityLoader _entityLoader;
        private readonly ILog _log;

        private IRuntimeProfilingItem _profilingItem;
        private CultureInfo _currentLanguage;
        private string _productUniqueFieldName;

        public ProductDeletionTransformer(
            IPipelineSettings pipelineSettings,
            IEntityMapper entityMapper,
            IFieldNameResolver fieldNameResolver,
            IStorefrontLoggerFactory storefrontLoggerFactory,
            ILogMessageBuilder logMessageBuilder,
            PmcConfiguration pmcConfiguration,
            IProductCodeResolver productCodeResolver,
            IEntityLoader entityLoader)
        {
            _pipelineSettings = pipelineSettings ?? throw new ArgumentNullException(nameof(pipelineSettings));
            _entityMapper = entityMapper ?? throw new ArgumentNullException(nameof(entityMapper));
            _fieldNameResolver = fieldNameResolver ?? throw new ArgumentNullException(nameof(fieldNameResolver));
            _logMessageBuilder = logMessageBuilder ?? throw new ArgumentNullException(nameof(logMessageBuilder));
            _pmcConfiguration = pmcConfiguration ?? throw new ArgumentNullException(nameof(pmcConfiguration));
            _productCodeResolver = productCodeResolver ?? throw new ArgumentNullException(nameof(productCodeResolver));
            _entityLoader = entityLoader ?? throw new ArgumentNullException(nameof(entityLoader));

            // The factory is checked before ProgressLog is read from it, so a missing factory
            // raises ArgumentNullException instead of a NullReferenceException.
            if (storefrontLoggerFactory == null)
            {
                throw new ArgumentNullException(nameof(storefrontLoggerFactory));
            }

            _log = storefrontLoggerFactory.ProgressLog ??
                   throw new ArgumentNullException("storefrontLoggerFactory.ProgressLog");
        }

        /// <summary>
        /// A positive value overrides the pipeline paging size. Zero, the default, or any negative
        /// value falls back to the pipeline setting.
        /// </summary>
        protected virtual int PagingSize { get; set; }

        public IEnumerable<TransformedItem<TProductDeletionDto, ProductWithItems<TProduct, TItem>>> Transform(ImportContext context, IEnumerable<TProductDeletionDto> items, IRuntimeProfilingItem profilingItem)
        {
            _profilingItem = profilingItem;
            _currentLanguage = CultureInfo.GetCultureInfo(context.Language);

            _productUniqueFieldName = _profilingItem.Monitor(
                () => _fieldNameResolver.GetUniqueFieldNameForEntityType(_pmcConfiguration.ProductEntityType));

            // For example, PagingSize 0 with a pipeline setting of 100 chunks by 100, while
            // PagingSize 25 chunks by 25.
            var pagingSize = PagingSize > 0 ? PagingSize : _pipelineSettings.PagingSize;
            return items.ToChunks(pagingSize).SelectMany(TransformChunk);
        }

        private IEnumerable<TransformedItem<TProductDeletionDto, ProductWithItems<TProduct, TItem>>> TransformChunk(
            IReadOnlyCollection<TProductDeletionDto> chunk)
        {
            // Links are loaded with the products because the item ids below are read from their
            // outbound links.
            var existingProducts = _profilingItem.Monitor(() => _entityLoader.LoadEntities(
                chunk
                    .Select(x => _productCodeResolver.ResolveCode(x.RecordId)),
                _productUniqueFieldName,
                LoadLevel.DataAndLinks));

            // Only links of the configured product-item type are followed, and their target ids
            // are the products' items. This query is lazy and runs once, through ToList inside the
            // timed load.
            var itemIds = existingProducts
                .SelectMany(product =>
                    product.Value.OutboundLinks
                        .Where(link => link.LinkType.Id.Equals(_pmcConfiguration.ProductItemLinkType.Id))
                        .Select(productItemLink => productItemLink.Target.Id));

            // Items are looked up by entity id rather than by unique field, and only their data is
            // loaded.
            var existingItems = _profilingItem.Monitor(() => _entityLoader.LoadEntities(
                itemIds.ToList(),
                LoadLevel.DataOnly));

            // Each record is transformed in its own profiling step. A null result drops that
            // record from the sequence handed on.
            return chunk
                .Select(productDeletion => _profilingItem.MonitorStep(() => Transform(productDeletion, existingProducts, existingItems)))
                .Where(transformedItem => transformedItem != null);
        }

        /// <summary>
        /// Null when no product has the record's code; otherwise the product with the items its
        /// product-item links point at.
        /// </summary>
        private TransformedItem<TProductDeletionDto, ProductWithItems<TProduct, TItem>> Transform(
            TProductDeletionDto productDeletion,
            IDictionary<string, Entity> existingProducts,
            IDictionary<int, Entity> existingItems)
        {
            var productCode = _productCodeResolver.ResolveCode(productDeletion.RecordId);
            if (!existingProducts.TryGetValue(productCode, out var productEntity))
            {
                return null;
            }

            var product = _entityMapper.Map<TProduct>(productEntity, _currentLanguage);
            _log.Info(_logMessageBuilder.Transform(product, productCode));

            var items = productEntity.OutboundLinks
                .Where(FindRequestedLinks)
                .Select(link => _entityMapper.Map<TItem>(existingItems[link.Target.Id], _currentLanguage))
                .ToList();

            return TransformedItem.Create(productDeletion, new ProductWithItems<TProduct, TItem>(product, items));
        }

        /// <summary>
        /// Applies the same test as the filter in TransformChunk: true when the link is of the
        /// configured product-item type.
        /// </summary>
        private bool FindRequestedLinks(Link link)
        {
            return link.LinkType.Id.Equals(_pmcConfiguration.ProductItemLinkType.Id);
        }
    }
}
