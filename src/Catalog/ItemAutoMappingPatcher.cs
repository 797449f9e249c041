/*
 * Patches each item of a product from the matching variation in the source product. The item's
 * code is read from the configured unique field for the item entity type and resolved to a record
 * id. The variation with that record id supplies the properties mapped onto the item wrapper.
 */
using System.Linq;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.InriverPmc.Import.Configuration;
using Prinerio.Storefront.Connector.InriverPmc.Import.Naming;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public class ItemAutoMappingPatcher<TProductDto, TProduct, TItem> : AutoMappingBasePatcher<TProductDto, ProductWithItems<TProduct, TItem>> where TProductDto : IProductDto where TProduct : BaseEntity, new() where TItem : BaseEntity, new()
    {
        readonly IVariationCodeResolver _variationCodeResolver;
        readonly string _itemUniqueFieldName;

        public ItemAutoMappingPatcher(IVariationCodeResolver variationCodeResolver, IFieldNameResolver fieldNameResolver, IPmcConfiguration pmcConfiguration)
        {
            _variationCodeResolver = variationCodeResolver ?? throw new System.ArgumentNullException(nameof(variationCodeResolver));
            _itemUniqueFieldName = fieldNameResolver.GetUniqueFieldNameForEntityType(pmcConfiguration.ItemEntityType);
        }
        
        protected override void Patch(TransformedItem<TProductDto, ProductWithItems<TProduct, TItem>> transformedItem, string language)
        {
            foreach (var itemEntity in transformedItem.Target.Items)
            {
                // Data that is not a string gives a null code, which is passed to the resolver as
                // it is.
                string code = itemEntity.GetEntity().GetField(_itemUniqueFieldName).Data as string;

                var recordId = _variationCodeResolver.ResolveRecordId(code);

                var properties = transformedItem.Source.Variations.FirstOrDefault(v => v.RecordId.Equals(recordId))?.Properties;

                // Items without a matching variation, or whose variation has no properties, are
                // left unchanged.
                if (properties == null)
                {
                    continue;
                }

                Map(properties, itemEntity, language);
            }
        }
    }
}
