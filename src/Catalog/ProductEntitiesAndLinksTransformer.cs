/*
 * Builds, for each incoming product record, mapped product and item entities joined by
 * product-item links. Records are handled a chunk at a time. Each chunk looks up existing products
 * and items in bulk by their resolved codes. Each record then reuses a found entity or creates
 * one, stamps its unique field with the code, and maps it for the current language. Initialize
 * must run before any chunk so that the unique field names are known.
 */
using System.Collections.Generic;
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.InriverPmc.Import.Configuration;
using Prinerio.Storefront.Connector.InriverPmc.Import.Extensions;
using Prinerio.Storefront.Connector.InriverPmc.Import.Mapping;
using Prinerio.Storefront.Connector.InriverPmc.Import.Naming;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public class ProductEntitiesAndLinksTransformer<TProductDto, TProduct, TItem> : TransformerBase<TProductDto, EntitiesAndLinks>
        where TProductDto : class, IProductDto
        where TProduct : BaseEntity, new()
        where TItem : BaseEntity, new()
    {
        private readonly IEntityLoader _entityLoader;
        private readonly IEntityMapper _entityMapper;
        private readonly IFieldNameResolver _fieldNameResolver;
        private readonly IProductCodeResolver _productCodeResolver;
        private readonly IVariationCodeResolver _variationCodeResolver;
        private readonly IPmcConfiguration _pmcConfiguration;
        /// <summary>
        /// Unique field names for the item and product entity types. They stay null until
        /// Initialize runs, which the base Transform does before any chunk is transformed.
        /// </summary>
        private string _itemUniqueFieldName;
        private string _productUniqueFieldName;

        public ProductEntitiesAndLinksTransformer(
            TransformerBaseOptions options,
            IEntityLoader entityLoader,
            IEntityMapper entityMapper,
            IFieldNameResolver fieldNameResolver,
            IProductCodeResolver productCodeResolver,
            IVariationCodeResolver variationCodeResolver,
            IPmcConfiguration pmcConfiguration)
            : base(options)
        {
            _entityLoader = entityLoader;
            _entityMapper = entityMapper;
            _fieldNameResolver = fieldNameResolver;
            _productCodeResolver = productCodeResolver;
            _variationCodeResolver = variationCodeResolver;
            _pmcConfiguration = pmcConfiguration;
        }

        protected override void Initialize()
        {
            _productUniqueFieldName = _fieldNameResolver.GetUniqueFieldNameForEntityType(_pmcConfiguration.ProductEntityType);
            _itemUniqueFieldName = _fieldNameResolver.GetUniqueFieldNameForEntityType(_pmcConfiguration.ItemEntityType);
        }

        protected override IEnumerable<TransformedItem<TProductDto, EntitiesAndLinks>> TransformChunk(
            IReadOnlyCollection<TProductDto> products)
        {
            // Products are found with one bulk lookup per chunk instead of one per record. Every
            // product code in the chunk is resolved and matched against the product unique field,
            // giving a dictionary keyed by code that TransformProduct probes. Links are loaded
            // along with the data.
            var existingProducts = ProfilingItem.Monitor(() => _entityLoader.LoadEntities(
                           products.Select(x => _productCodeResolver.ResolveCode(x.RecordId)).ToArray(),
                           _productUniqueFieldName,
                           inRiver.Remoting.Objects.LoadLevel.DataAndLinks));

            // Items for all variations of all products in the chunk come from one lookup on the
            // item unique field. Only field data is loaded, since item links are not read here.
            var existingItems = ProfilingItem.Monitor(() => _entityLoader.LoadEntities(
                products.SelectMany(x => x.Variations).Select(y => _variationCodeResolver.ResolveCode(y.RecordId)),
                _itemUniqueFieldName,
                inRiver.Remoting.Objects.LoadLevel.DataOnly));

            // Each product is transformed, inside its own profiling step, only when the caller
            // enumerates the result.
            return products.Select(product => ProfilingItem.MonitorStep(() =>
                TransformProduct(product, existingProducts, existingItems)));
        }

        private TransformedItem<TProductDto, EntitiesAndLinks> TransformProduct(
            TProductDto product,
            IDictionary<string, inRiver.Remoting.Objects.Entity> existingProducts,
            IDictionary<string, inRiver.Remoting.Objects.Entity> existingItems)
        {
            var entitiesAndLinks = new EntitiesAndLinks();

            entitiesAndLinks.OwnedLinkTypeIds.Add(_pmcConfiguration.ProductItemLinkType.Id);

            var productCode = _productCodeResolver.ResolveCode(product.RecordId);

            // A code with no existing entity gets a fresh entity of the configured product type.
            // Either way the unique field is then set to the code, so a new entity carries its
            // identity and an existing one keeps the same value.
            if (!existingProducts.TryGetValue(productCode, out var productEntity))
            {
                productEntity = inRiver.Remoting.Objects.Entity.CreateEntity(_pmcConfiguration.ProductEntityType);
            }

            productEntity.SetField(_productUniqueFieldName, productCode);

            var mappedProduct = entitiesAndLinks.AddEntity(_entityMapper.Map<TProduct>(productEntity, CurrentLanguage));

            // Each variation becomes an item linked from the product. A record with three
            // variations yields four entities and three links. A record with no variations yields
            // the product alone and no links.
            foreach (var variation in product.Variations)
            {
                var variationCode = _variationCodeResolver.ResolveCode(variation.RecordId);

                if (!existingItems.TryGetValue(variationCode, out var itemEntity))
                {
                    itemEntity = inRiver.Remoting.Objects.Entity.CreateEntity(_pmcConfiguration.ItemEntityType);
                }

                itemEntity.SetField(_itemUniqueFieldName, variationCode);

                var mappedItem = entitiesAndLinks.AddEntity(_entityMapper.Map<TItem>(itemEntity, CurrentLanguage));

                entitiesAndLinks.AddLink(mappedProduct, mappedItem, _pmcConfiguration.ProductItemLinkType.Id);
            }

            return TransformedItem.Create(product, entitiesAndLinks);
        }
    }
}
