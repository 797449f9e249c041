/*
 * Maps the source product's top-level properties onto the product wrapper in the import language;
 * a null property collection leaves the product unchanged.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Catalog;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public class ProductAutoMappingPatcher<TProductDto, TProduct, TItem> : AutoMappingBasePatcher<TProductDto, ProductWithItems<TProduct, TItem>> where TProductDto : IProductDto where TProduct : BaseEntity, new() where TItem : BaseEntity, new()
    {
        protected override void Patch(TransformedItem<TProductDto, ProductWithItems<TProduct, TItem>> transformedItem, string language)
        {
            ICollection<IPropertyDto> properties = transformedItem.Source.Properties;

            if (properties == null)
            {
                return;
            }

            // Items are not touched here; ItemAutoMappingPatcher patches them separately from
            // variations.
            Map(properties, transformedItem.Target.Product, language);
        }
    }
}
