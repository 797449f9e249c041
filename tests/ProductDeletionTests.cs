/*
 * Checks that Program.DeleteProducts removes products from a container built by Pmc.NewContainer,
 * after Program.ImportProducts has filled it. Deletion records are matched to products by record
 * id. Each test then checks three things: what the call returns, which entities can still be found
 * by their unique-id field, and what was logged. The first test clears the log before deleting, so
 * only the deletion's messages are compared. The second test makes one delete fail and checks that
 * the error is logged and that the run ends with an exception.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using log4net.Core;
using Prinerio.Storefront.Connector.Common.Catalog;
using Xunit;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Tests
{
    public class ProductDeletionTests
    {
        [Fact]
        public void AProductIsDeletedWithItsItemsAndAnUnknownOneIsDropped()
        {
            var container = Pmc.NewContainer();
            Program.ImportProducts(container, "en", new[] { Pmc.Product("P1", "Shirt", "P1-S", "P1-M"), Pmc.Product("P2", "Cap") });
            var shirt = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "media", "shirt.svg");
            Program.ImportProductMedia(container, "en", new[] { new EntryMediaDto { ProductCode = "P1", Media = { new MediaDto { Url = shirt } } } });
            // Finds the resource that the media import attached to P1 through its single
            // ProductResource link, so the test can check later that the resource outlives the
            // product.
            var resourceId = container.Find("ProductUniqueId", "P1").OutboundLinks.Single(link => link.LinkType.Id == "ProductResource").Target.Id;
            Pmc.ClearLog();

            // "NOPE" matches no imported product, so it is dropped without an error and only P1
            // counts as deleted.
            var deleted = Program.DeleteProducts(container, "en", new[] { new ProductDeletionDto { RecordId = "P1" }, new ProductDeletionDto { RecordId = "NOPE" } });

            Assert.Single(deleted);
            Assert.Null(container.Find("ProductUniqueId", "P1"));
            Assert.Null(container.Find("ItemUniqueId", "P1-S"));
            Assert.Null(container.Find("ItemUniqueId", "P1-M"));
            Assert.NotNull(container.Find("ProductUniqueId", "P2"));
            // The resource entity is still there after its product is deleted, so the delete does
            // not cascade over ProductResource links.
            Assert.Single(container.All(resourceId));
            // The product is logged first and its items follow in their variation order, P1-S then
            // P1-M.
            Assert.Equal(
                new[] { "Content of type Product with code P1 deleted", "Content of type Item with code P1-S deleted", "Content of type Item with code P1-M deleted" },
                Pmc.LogMessages().Where(message => message.EndsWith("deleted")));
        }

        [Fact]
        public void AFailedDeleteIsLoggedAndStopsTheRun()
        {
            var container = Pmc.NewContainer();
            Program.ImportProducts(container, "en", new[] { Pmc.Product("P1", "Shirt"), Pmc.Product("P2", "Cap") });
            // The same record is passed twice, so the second delete of P1 finds nothing to delete
            // and throws ArgumentException.
            var twice = new ProductDeletionDto { RecordId = "P1" };

            Assert.Throws<ArgumentException>(() => Program.DeleteProducts(container, "en", new[] { twice, twice, new ProductDeletionDto { RecordId = "P2" } }));

            // Only one error is logged, for the failing record, and it carries the exception
            // object.
            var error = Pmc.LogEvents().Single(x => x.Level == Level.Error);
            Assert.Equal("Content of type Product with code P1 could not be deleted", error.RenderedMessage);
            Assert.NotNull(error.ExceptionObject);
            // P2 comes after the failing record and is still present, so the run stops at the
            // first failure instead of skipping it.
            Assert.NotNull(container.Find("ProductUniqueId", "P2"));
        }
    }
}
