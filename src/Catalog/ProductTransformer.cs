/*
 * Turns storefront product records into product entities paired with their item entities, working
 * chunk by chunk so that existing PMC entities are fetched in bulk rather than one record at a
 * time. Transform chooses the chunk size and stores the language and profiling item. Each chunk
 * then resolves the unique field names, loads existing products and items, and passes each record
 * with both lookups to TransformProduct. The returned sequence is lazy, so nothing is loaded until
 * the caller enumerates it.
 */
using inRiver.Remoting.Objects;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;
using Prinerio.Storefront.Connector.InriverPmc.Import.Configuration;
using Prinerio.Storefront.Connector.InriverPmc.Import.Mapping;
using Prinerio.Storefront.Connector.InriverPmc.Import.Naming;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using log4net;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public class ProductTransformer<TProductDto, TProduct, TItem> : 
        ITransformer<TProductDto, ProductWithItems<TProduct, TItem>>
        where TProductDto : IProductDto
        where TProduct : BaseEntity, new()
        where TItem : BaseEntity, new()
    {
        private readonly IEntityMapper _entityMapper;
        private readonly IFieldNameResolver _fieldNameResolver;
        private readonly IPmcConfiguration _pmcConfiguration;
        private readonly IPipelineSettings _pipelineSettings;
        private readonly ILogMessageBuilder _logMessageBuilder;
        private readonly IProductCodeResolver _productCodeResolver;
        private readonly IVariationCodeResolver _variationCodeResolver;
        private readonly IEntityLoader _entityLoader;
        private readonly ILog _log;
        /// <summary>
        /// Per-call state that Transform sets and every chunk of that call reads. A later Transform
        /// call overwrites it, including for a sequence from an earlier call that is still being
        /// enumerated.
        /// </summary>
        private IRuntimeProfilingItem _profilingItem;
        private CultureInfo _currentLanguage;

        /// <summary>
        /// Set at the start of each chunk and read while that chunk's products are transformed.
        /// </summary>
        private string _productUniqueFieldName;
        private string _itemUniqueFieldName;

        public ProductTransformer(
            IEntityMapper entityMapper,
            IFieldNameResolver fieldNameResolver,
            IPmcConfiguration pmcConfiguration,
            IPipelineSettings pipelineSettings,
            IStorefrontLoggerFactory storefrontLoggerFactory,
            ILogMessageBuilder logMessageBuilder,
            IProductCodeResolver productCodeResolver,
            IVariationCodeResolver variationCodeResolver,
            IEntityLoader entityLoader)
        {
            _entityMapper = entityMapper ?? throw new ArgumentNullException(nameof(entityMapper));
            _fieldNameResolver = fieldNameResolver ?? throw new ArgumentNullException(nameof(fieldNameResolver));
            _pmcConfiguration = pmcConfiguration ?? throw new ArgumentNullException(nameof(pmcConfiguration));
            _pipelineSettings = pipelineSettings ?? throw new ArgumentNullException(nameof(pipelineSettings));
            _logMessageBuilder = logMessageBuilder ?? throw new ArgumentNullException(nameof(logMessageBuilder));
            _productCodeResolver = productCodeResolver ?? throw new ArgumentNullException(nameof(productCodeResolver));
            _variationCodeResolver = variationCodeResolver ?? throw new ArgumentNullException(nameof(variationCodeResolver));
            _entityLoader = entityLoader ?? throw new ArgumentNullException(nameof(entityLoader));

            if (storefrontLoggerFactory == null)
            {
                throw new ArgumentNullException(nameof(storefrontLoggerFactory));
            }

            _log = storefrontLoggerFactory.ProgressLog ??
                throw new ArgumentNullException($"{nameof(storefrontLoggerFactory)}.{nameof(storefrontLoggerFactory.ProgressLog)}");
        }

        /// <summary>
        /// Override for the chunk size. Zero or below falls back to the pipeline setting: a
        /// subclass returning 50 gets chunks of 50, while the default 0 uses
        /// _pipelineSettings.PagingSize.
        /// </summary>
        protected virtual int PagingSize { get; set; }

        public IEnumerable<TransformedItem<TProductDto, ProductWithItems<TProduct, TItem>>> Transform(
            ImportContext context,
            IEnumerable<TProductDto> items,
            IRuntimeProfilingItem profilingItem)
        {
            _profilingItem = profilingItem;
            // GetCultureInfo throws CultureNotFoundException for an unknown culture name, and it
            // does so before any chunk is touched.
            _currentLanguage = CultureInfo.GetCultureInfo(context.Language);

            var pagingSize = PagingSize > 0 ? PagingSize : _pipelineSettings.PagingSize;

            return items
                .ToChunks(pagingSize: pagingSize)
                .SelectMany(TransformChunk);
        }

        private IEnumerable<TransformedItem<TProductDto, ProductWithItems<TProduct, TItem>>> TransformChunk(IReadOnlyCollection<TProductDto> chunk)
        {
            // These are resolved per chunk rather than once per call, so every chunk queries the
            // resolver again for the same two entity types.
            _productUniqueFieldName = _profilingItem.Monitor(() =>
                _fieldNameResolver.GetUniqueFieldNameForEntityType(_pmcConfiguration.ProductEntityType));

            _itemUniqueFieldName = _profilingItem.Monitor(() =>
                _fieldNameResolver.GetUniqueFieldNameForEntityType(_pmcConfiguration.ItemEntityType));

            // Products are matched on ExternalId against the product unique field. They are loaded
            // with outbound links so their existing product-to-item links are present on the
            // loaded entities.
            var existingProducts = _profilingItem.Monitor(() =>
                _entityLoader.LoadEntities(
                    chunk.Select(x => x.ExternalId).ToArray(), 
                    _productUniqueFieldName,
                    LoadLevel.DataAndOutboundLinks));

            // Codes come from every variation of every record in the chunk, each RecordId passed
            // through the variation code resolver. A chunk of 3 records with 2 variations each
            // looks up 6 codes in one call; items need data only.
            var existingItems = _profilingItem.Monitor(() =>
                _entityLoader.LoadEntities(
                    chunk.SelectMany(x => x.Variations.Select(y => _variationCodeResolver.ResolveCode(y.RecordId))).ToArray(),
                    _itemUniqueFieldName,
                    LoadLevel.DataOnly));

            // Each record is transformed against its own chunk's lookups, as one profiling step
            // per record.
            return chunk.Select(product =>
                _profilingItem.MonitorStep(
                    () => TransformProduct(product, existingProducts, existingItems), 
                    1));
        }

        /// <summary>
        /// The existing product is found under the key the chunk loaded it by, its ExternalId;
        /// each variation's item under its resolved code. What is not found is created.
        /// </summary>
        private TransformedItem<TProductDto, ProductWithItems<TProduct, TItem>> TransformProduct(
            TProductDto product,
            IDictionary<string, Entity> existingProducts,
            IDictionary<string, Entity> existingItems)
        {
            var productCode = _productCodeResolver.ResolveCode(product.RecordId);
            var productEntity = existingProducts.GetValueOrDefault(product.ExternalId) ?? CreateProductEntity(productCode);
            var mappedProduct = _entityMapper.Map<TProduct>(productEntity, _currentLanguage);

            _log.Info(_logMessageBuilder.Transform(mappedProduct, productCode));

            var items = new List<TItem>();
            foreach (var variation in product.Variations)
            {
                var variationCode = _variationCodeResolver.ResolveCode(variation.RecordId);
                var itemEntity = existingItems.GetValueOrDefault(variationCode) ?? CreateItemEntity(variationCode);
                var mappedItem = _entityMapper.Map<TItem>(itemEntity, _currentLanguage);

                _log.Info(_logMessageBuilder.Transform(mappedItem, variationCode));
                items.Add(mappedItem);
            }

            return TransformedItem.Create(product, new ProductWithItems<TProduct, TItem>(mappedProduct, items));
        }

        private Entity CreateProductEntity(string code)
        {
            var entity = Entity.CreateEntity(_pmcConfiguration.ProductEntityType);
            entity.GetField(_productUniqueFieldName).Data = code;
            return entity;
        }

        private Entity CreateItemEntity(string code)
        {
            var entity = Entity.CreateEntity(_pmcConfiguration.ItemEntityType);
            entity.GetField(_itemUniqueFieldName).Data = code;
            return entity;
        }
    }
}
