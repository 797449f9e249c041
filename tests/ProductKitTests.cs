/*
 * Checks Program.ImportProductKits with one kit record, K1, whose groups each name a single record
 * id. Each member becomes a link from the kit: ProductKitProduct when the id belongs to a product,
 * ProductKitItem when it belongs to an item. Each link has a link entity that stores the group
 * name. NewContainerWithProducts first imports P1 with one item, P1-M, so kit members have
 * something to resolve to. Links reads each link back as its type, target code and group name.
 */
using System.Linq;
using Example;
using Prinerio.Storefront.Connector.Catalog;
using StructureMap;
using Xunit;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Tests
{
    public class ProductKitTests
    {
        [Fact]
        public void AKitIsLinkedToItsProductsAndItemsThroughGroupEntities()
        {
            var container = NewContainerWithProducts();

            ImportKit(container, ("Top", "P1"), ("Size", "P1-M"));

            // P1 is a product and P1-M is an item, so each gets its own link type and keeps its
            // group name.
            Assert.Equal(new[] { ("ProductKitProduct", "P1", "Top"), ("ProductKitItem", "P1-M", "Size") }, Links(container));
        }

        [Fact]
        public void LinksAreReusedByTargetAndGroupName()
        {
            var container = NewContainerWithProducts();
            ImportKit(container, ("Top", "P1"), ("Size", "P1-M"));
            var first = container.Find("ProductKitUniqueId", "K1").OutboundLinks;

            ImportKit(container, ("Top", "P1"), ("Size", "P1-M"));
            // Importing the same kit again reuses the existing links, so their ids stay the same.
            Assert.Equal(first.Select(link => link.Id), container.Find("ProductKitUniqueId", "K1").OutboundLinks.Select(link => link.Id));

            // Renaming P1-M's group from "Size" to "Other" keeps the P1 link. The P1-M link is
            // replaced, and neither the old link nor its link entity remains.
            ImportKit(container, ("Top", "P1"), ("Other", "P1-M"));
            var moved = container.Find("ProductKitUniqueId", "K1").OutboundLinks;
            Assert.Equal(first[0].Id, moved[0].Id);
            Assert.DoesNotContain(moved, link => link.Id == first[1].Id || link.LinkEntity.Id == first[1].LinkEntity.Id);
            Assert.Equal(new[] { ("ProductKitProduct", "P1", "Top"), ("ProductKitItem", "P1-M", "Other") }, Links(container));

            // A member with no group name still gets a link, and a rerun reuses that link by its
            // target.
            ImportKit(container, (null, "P1"));
            var unnamed = container.Find("ProductKitUniqueId", "K1").OutboundLinks;
            ImportKit(container, (null, "P1"));
            Assert.Equal(unnamed.Select(link => link.Id), container.Find("ProductKitUniqueId", "K1").OutboundLinks.Select(link => link.Id));
        }

        [Fact]
        public void ARecordIdOfNoProductOrItemThrows()
        {
            var container = NewContainerWithProducts();

            // P9 is neither an imported product nor an item, so the kit cannot link it and the
            // import throws.
            Assert.Throws<LinkNotCreatedException>(() => ImportKit(container, ("Top", "P1"), ("Size", "P9")));
        }

        private static IContainer NewContainerWithProducts()
        {
            var container = Pmc.NewContainer();
            Program.ImportProducts(container, "en", new[] { Pmc.Product("P1", "Shirt", "P1-M") });
            return container;
        }

        private static void ImportKit(IContainer container, params (string Group, string RecordId)[] members)
        {
            // Builds one group per member, each holding just that member's record id.
            var groups = members.Select(x => new ProductKitGroup { GroupName = x.Group, RecordIds = new[] { x.RecordId } }).ToList();
            Program.ImportProductKits(container, "en", new[] { new ProductKitDto { RecordId = "K1", ProductKitGroups = groups } });
        }

        /// <summary>
        /// The kit's links as link type, target code and group name.
        /// </summary>
        private static (string, string, string)[] Links(IContainer container) =>
            container.Find("ProductKitUniqueId", "K1").OutboundLinks
                .Select(link => (link.LinkType.Id,
                    (string)container.All(link.Target.Id).Single().Fields[0].Data,
                    (string)container.All(link.LinkEntity.Id).Single().GetField("ProductKitGroupGroupName").Data))
                .ToArray();
    }
}
