/*
 * Checks how product links are written. Program.ImportProductLinks saves products and items and
 * links them with ProductItem. EntitiesAndLinksWriter is given an EntitiesAndLinks object that
 * collects mapped entities, the links wanted between them, and OwnedLinkTypeIds. OwnedLinkTypeIds
 * names the link types the writer may remove when they are not wanted. Write wraps the collection
 * in a TransformedItem and enumerates the writer's result so the write takes place.
 */
using System.Linq;
using Example;
using inRiver.Remoting.Objects;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.InriverPmc.Import.Catalog;
using Prinerio.Storefront.Connector.InriverPmc.Import.Configuration;
using Prinerio.Storefront.Connector.InriverPmc.Import.Extensions;
using Prinerio.Storefront.Connector.InriverPmc.Import.Mapping;
using StructureMap;
using Xunit;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Tests
{
    public class ProductLinksTests
    {
        [Fact]
        public void ProductsAndItemsAreSavedAndLinkedAndADroppedVariationIsUnlinked()
        {
            var container = Pmc.NewContainer();
            // Creates one ProductItem link per variation, in the order P3-S, P3-M.
            Program.ImportProductLinks(container, "en", new[] { Pmc.Product("P3", "Bag", "P3-S", "P3-M") });
            var links = container.Find("ProductUniqueId", "P3").OutboundLinks;
            Assert.Equal(new[] { "ProductItem", "ProductItem" }, links.Select(link => link.LinkType.Id));
            Assert.Equal(new[] { "P3-S", "P3-M" }, container.All(links.Select(link => link.Target.Id).ToArray()).Select(item => item.GetField("ItemUniqueId").Data));

            Program.ImportProductLinks(container, "en", new[] { Pmc.Product("P3", "Bag", "P3-M") });

            // A rerun without P3-S removes only that link. P3-M's link keeps its id.
            Assert.Equal(links[1].Id, Assert.Single(container.Find("ProductUniqueId", "P3").OutboundLinks).Id);
        }

        [Fact]
        public void WriterPrunesOnlyOwnedLinkTypesAndMatchesLinksByTypeAndTarget()
        {
            var container = Pmc.NewContainer();
            Program.ImportProductLinks(container, "en", new[] { Pmc.Product("P1", "Shirt", "P1-S") });
            var configuration = container.GetInstance<IPmcConfiguration>();
            var dataService = container.Manager().DataService;
            // Two resources are linked to P1 by ProductResource directly through the data service,
            // so these links exist before the writer runs.
            var resource = dataService.AddEntity(Entity.CreateEntity(configuration.ResourceEntityType));
            var unwanted = dataService.AddEntity(Entity.CreateEntity(configuration.ResourceEntityType));
            var source = container.Find("ProductUniqueId", "P1");
            dataService.AddLinks(new[] { resource, unwanted }.Select(target => new Link { LinkType = configuration.ProductResourceLinkType, Source = source, Target = target }).ToList());

            // Only ProductItem is owned, so existing ProductResource links are never pruned, even
            // the one to "unwanted".
            var entitiesAndLinks = new EntitiesAndLinks { OwnedLinkTypeIds = { "ProductItem" } };
            var product = entitiesAndLinks.AddEntity(Map<Product>(container, container.Find("ProductUniqueId", "P1")));
            // A new item entity that has not been stored yet. The writer adds it, so its id is
            // known only after the write.
            var item = entitiesAndLinks.AddEntity(Map<Item>(container, Entity.CreateEntity(configuration.ItemEntityType)));
            var linkedItem = container.Find("ItemUniqueId", "P1-S");
            entitiesAndLinks.AddLink(product, item, "ProductItem");
            // ProductItem to a resource: no existing link has this type and target, so a new link
            // is made. Links are matched on type and target together, not on target alone.
            entitiesAndLinks.AddLink(product, Map<BaseResource>(container, resource), "ProductItem");
            // This type and target match an existing link, so that link is reused and not
            // duplicated.
            entitiesAndLinks.AddLink(product, Map<BaseResource>(container, resource), "ProductResource");
            entitiesAndLinks.AddLink(product, Map<Item>(container, linkedItem), "ProductResource");
            Write(container, entitiesAndLinks);

            var links = container.Find("ProductUniqueId", "P1").OutboundLinks;
            // The pre-existing ProductItem link to P1-S is gone, because its type is owned and it
            // was not wanted. Kept links come first, followed by the new ones in the order they
            // were added.
            Assert.Equal(new[] { ("ProductResource", resource.Id), ("ProductResource", unwanted.Id), ("ProductItem", item.GetEntity().Id), ("ProductItem", resource.Id), ("ProductResource", linkedItem.Id) }, links.Select(link => (link.LinkType.Id, link.Target.Id)));
        }

        [Fact]
        public void AWantedLinkOfAnUnknownLinkTypeStopsTheWrite()
        {
            var container = Pmc.NewContainer();
            var configuration = container.GetInstance<IPmcConfiguration>();
            var entitiesAndLinks = new EntitiesAndLinks();
            var product = entitiesAndLinks.AddEntity(Map<Product>(container, Entity.CreateEntity(configuration.ProductEntityType)));
            // "ProductGift" is not a link type the container knows, so the write fails when it
            // reaches this link.
            entitiesAndLinks.AddLink(product, entitiesAndLinks.AddEntity(Map<Item>(container, Entity.CreateEntity(configuration.ItemEntityType))), "ProductGift");

            Assert.Throws<LinkTypeNotFoundException>(() => Write(container, entitiesAndLinks));
        }

        /// <summary>
        /// Maps an entity to a model in the "en" culture, using the container's mapper.
        /// </summary>
        private static T Map<T>(IContainer container, Entity entity) where T : BaseEntity, new() =>
            container.GetInstance<IEntityMapper>().Map<T>(entity, System.Globalization.CultureInfo.GetCultureInfo("en"));

        /// <summary>
        /// ToList enumerates the writer's result so the write runs before the caller checks the
        /// container.
        /// </summary>
        private static void Write(IContainer container, EntitiesAndLinks entitiesAndLinks) =>
            container.GetInstance<EntitiesAndLinksWriter<ProductDto>>()
                .Write(new ImportContext { Language = "en" }, new[] { TransformedItem.Create(new ProductDto(), entitiesAndLinks) }, new RuntimeProfilingItem())
                .ToList();
    }
}
