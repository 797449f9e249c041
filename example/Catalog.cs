/*
 * The catalog classes a storefront project supplies for its PMC model: a product with a name, an
 * [AddCvlValue] colour and a weight, an item with a name, and a kit with a name. Resources use the
 * module's BaseResource.
 */
using Prinerio.Storefront.Connector.InriverPmc.Import.Catalog;
using Prinerio.Storefront.Connector.InriverPmc.Import.Mapping;

namespace Example
{
    public class Product : BaseEntity
    {
        public string Name { get; set; }

        [AddCvlValue]
        public string Color { get; set; }

        public int Weight { get; set; }
    }

    public class Item : BaseEntity
    {
        public string Name { get; set; }
    }

    public class ProductKit : BaseProductKitEntity
    {
        public string Name { get; set; }
    }
}
