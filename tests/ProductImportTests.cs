/*
 * Checks product import end to end and also checks its parts one at a time. Program.ImportProducts
 * turns product records into Product entities, Item entities and ProductItem links. IEntityMapper
 * maps a stored entity to a model in a given culture. ProductAutoMappingPatcher copies record
 * properties onto that model. IEntityWriter saves it back. Repeated runs against one container
 * check that entities and links are reused, and that an entity's Version rises only when something
 * actually changed.
 */
using System.Globalization;
using System.Linq;
using Example;
using inRiver.Remoting.Objects;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.InriverPmc.Import.Catalog;
using Prinerio.Storefront.Connector.InriverPmc.Import.Configuration;
using Prinerio.Storefront.Connector.InriverPmc.Import.Mapping;
using Xunit;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Tests
{
    public class ProductImportTests
    {
        /// <summary>
        /// The culture passed to the mapper; it matches the "en" language the imports use.
        /// </summary>
        private static readonly CultureInfo En = CultureInfo.GetCultureInfo("en");

        [Fact]
        public void ProductRecordsBecomeProductsLinkedToTheirItems()
        {
            var container = Pmc.NewContainer();
            var shirt = Pmc.Product("P1", "Shirt", "P1-S", "P1-M");
            // The record property "Weight", of integer kind, ends up in the entity field
            // "ProductWeight" as the number 250.
            shirt.Properties.Add(Pmc.Property("Weight", PropertyType.Integer, "250"));

            Program.ImportProducts(container, "en", new[] { shirt, Pmc.Product("P2", "Cap") });

            var product = container.Find("ProductUniqueId", "P1");
            Assert.Equal("Shirt", product.Text("ProductName"));
            Assert.Equal(250, product.GetField("ProductWeight").Data);
            Assert.All(product.OutboundLinks, link => Assert.Equal("ProductItem", link.LinkType.Id));
            var items = container.All(product.OutboundLinks.Select(link => link.Target.Id).ToArray());
            // Items follow the order of the variation codes in the record: P1-S, then P1-M.
            Assert.Equal(new[] { "P1-S", "P1-M" }, items.Select(item => item.GetField("ItemUniqueId").Data));
            // An item's name is made from the product name and the item code, for example "Shirt"
            // and "P1-M" give "Shirt P1-M".
            Assert.Equal("Shirt P1-M", items[1].Text("ItemName"));
            Assert.Empty(container.Find("ProductUniqueId", "P2").OutboundLinks);
        }

        [Fact]
        public void ASecondRunAddsNothingAndSavesOnlyChangedEntities()
        {
            var container = Pmc.NewContainer();
            Program.ImportProducts(container, "en", new[] { Pmc.Product("P1", "Shirt", "P1-S"), Pmc.Product("P2", "Cap") });
            // Takes a snapshot of the stored entities with ids 1 to 20, to compare against after
            // the later runs.
            var stored = container.All(Enumerable.Range(1, 20).ToArray());

            Pmc.ClearLog();
            Program.ImportProducts(container, "en", new[] { Pmc.Product("P1", "Shirt", "P1-S"), Pmc.Product("P2", "Cap") });
            // An identical rerun saves none of the three entities (P1, P1-S and P2); each one is
            // logged as unchanged instead.
            Assert.Equal(3, Pmc.LogMessages().Count(message => message.EndsWith("was not saved, no changes")));

            // Only P2's name changes in this run, from "Cap" to "Hat".
            Program.ImportProducts(container, "en", new[] { Pmc.Product("P1", "Shirt", "P1-S"), Pmc.Product("P2", "Hat") });

            var again = container.All(Enumerable.Range(1, 20).ToArray());
            Assert.Equal(stored.Select(x => x.Id), again.Select(x => x.Id));
            Assert.Equal(stored.Select(x => x.OutboundLinks.Count), again.Select(x => x.OutboundLinks.Count));
            var hat = container.Find("ProductUniqueId", "P2");
            Assert.Equal("Hat", hat.Text("ProductName"));
            // P1 and P1-S stay at version 1 over all three runs, while P2 reaches version 2 from
            // its one real change.
            Assert.Equal(new[] { 1, 1, 2 }, new[] { container.Find("ProductUniqueId", "P1"), container.Find("ItemUniqueId", "P1-S"), hat }.Select(x => x.Version));
        }

        [Fact]
        public void ADroppedVariationLosesItsLinkAndTheOthersStay()
        {
            var container = Pmc.NewContainer();
            Program.ImportProducts(container, "en", new[] { Pmc.Product("P1", "Shirt", "P1-S", "P1-M") });
            // The second link points to P1-M, because links follow the variation order P1-S, P1-M.
            var mediumLink = container.Find("ProductUniqueId", "P1").OutboundLinks[1];

            Program.ImportProducts(container, "en", new[] { Pmc.Product("P1", "Shirt", "P1-M") });

            // Dropping P1-S from the record removes only its link. The P1-M link keeps its id, and
            // the P1-S item entity stays in the container.
            var link = Assert.Single(container.Find("ProductUniqueId", "P1").OutboundLinks);
            Assert.Equal(mediumLink.Id, link.Id);
            Assert.NotNull(container.Find("ItemUniqueId", "P1-S"));
        }

        [Fact]
        public void PatcherSetsAPropertyOnlyWhenItsKindMatchesTheTargetType()
        {
            var container = Pmc.NewContainer();
            // Maps a fresh entity of the configured product type, giving an empty Product for the
            // patcher to fill.
            var product = container.GetInstance<IEntityMapper>().Map<Product>(Entity.CreateEntity(container.GetInstance<IPmcConfiguration>().ProductEntityType), En);
            product.Name = "Shirt";
            product.Weight = 5;

            // Each property's kind is the opposite of its target's type (integer into string,
            // string into integer), so neither value is written.
            Patch(product, Pmc.Property("Name", PropertyType.Integer, "12"), Pmc.Property("Weight", PropertyType.String, "250"));
            Assert.Equal(("Shirt", 5), (product.Name, product.Weight));

            // Color's property is given "sv" while the context language is "en", and Color stays
            // null. Name and Weight match their kinds and are set.
            Patch(product, Pmc.Property("Name", PropertyType.String, "Cap"), Pmc.Property("Weight", PropertyType.Integer, "250"), Pmc.Property("Color", PropertyType.String, "Red", "sv"), Pmc.Property("Size", PropertyType.String, "L"));
            Assert.Equal(("Cap", 250, null), (product.Name, product.Weight, product.Color));
        }

        [Fact]
        public void EntityWriterSendsOnlyTheChangedFields()
        {
            var container = Pmc.NewContainer();
            var shirt = Pmc.Product("P1", "Shirt");
            shirt.Properties.Add(Pmc.Property("Weight", PropertyType.Integer, "250"));
            Program.ImportProducts(container, "en", new[] { shirt });
            var mapper = container.GetInstance<IEntityMapper>();
            var writer = container.GetInstance<IEntityWriter>();
            var product = mapper.Map<Product>(container.Find("ProductUniqueId", "P1"), En);

            // Another client changes the weight to 300 directly, which moves the entity to version
            // 2. The mapped product still holds 250.
            var byOtherClient = container.Find("ProductUniqueId", "P1");
            byOtherClient.GetField("ProductWeight").Data = 300;
            container.Manager().DataService.UpdateEntity(byOtherClient);
            product.Name = "Shirt 2";
            writer.AddOrUpdate(product);

            var saved = container.Find("ProductUniqueId", "P1");
            // Only the changed Name is sent, so the other client's 300 survives and the save
            // produces version 3.
            Assert.Equal(("Shirt 2", 300, 3), (saved.Text("ProductName"), saved.GetField("ProductWeight").Data, saved.Version));
            // Writing a freshly mapped, unchanged product does not save anything, so the version
            // stays at 3.
            writer.AddOrUpdate(mapper.Map<Product>(saved, En));
            Assert.Equal(3, container.Find("ProductUniqueId", "P1").Version);
        }

        /// <summary>
        /// Wraps the properties in a ProductDto, pairs it with the product and an empty item list,
        /// and runs the patcher in the "en" context. ToList enumerates the returned sequence so the
        /// patch has run before the asserts.
        /// </summary>
        private static void Patch(Product product, params PropertyDto[] properties)
        {
            var item = TransformedItem.Create(new ProductDto { Properties = properties.ToList<IPropertyDto>() }, new ProductWithItems<Product, Item>(product, new Item[0]));
            new ProductAutoMappingPatcher<ProductDto, Product, Item>().Patch(new ImportContext { Language = "en" }, new[] { item }, new RuntimeProfilingItem()).ToList();
        }
    }
}
