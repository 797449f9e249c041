/*
 * Tests media import: files named by url are uploaded to the server, each described by a resource
 * entity and linked from its product, item or kit. Each test instance has its own temp folder with
 * two files and a container holding product P1, its variation P1-M and kit K1 grouping P1. A
 * second import compares contents: an unchanged file keeps its resource and upload, a changed one
 * replaces the upload, and a file no longer listed loses its link and its resource.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Example;
using inRiver.Remoting.Objects;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common.Catalog;
using StructureMap;
using Xunit;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Tests
{
    public class MediaTests
    {
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        private readonly IContainer _container = Pmc.NewContainer();

        public MediaTests()
        {
            // The constructor runs before each test, so every test starts from this product,
            // variation and kit.
            Program.ImportProducts(_container, "en", new[] { Pmc.Product("P1", "Shirt", "P1-M") });
            Program.ImportProductKits(_container, "en", new[] { new ProductKitDto { RecordId = "K1", ProductKitGroups = new[] { new ProductKitGroup { GroupName = "Top", RecordIds = new[] { "P1" } } } } });
            File.WriteAllText(Path.Combine(_folder, "shirt.svg"), "<svg/>");
            File.WriteAllText(Path.Combine(_folder, "care.txt"), "Wash at 40");
        }

        [Fact]
        public void MediaAreUploadedAndLinkedToProductsItemsAndKits()
        {
            // NOPE matches no product, and only one entry is expected back in written.
            var written = Program.ImportProductMedia(_container, "en", new[] { Entry("P1", "shirt.svg", "care.txt"), Entry("NOPE", "shirt.svg") });
            // The http url points at a host that never resolves; the item still gets just one
            // link, so this media is expected to be skipped.
            Program.ImportItemMedia(_container, "en", new[] { Entry("P1-M", "shirt.svg", "http://media.invalid/none.png") });
            var kitEntry = Entry("K1", "shirt.svg");
            ((MediaDto)kitEntry.Media.First()).ContentIdentifier = "kit-v1";
            Program.ImportProductKitMedia(_container, "en", new[] { kitEntry });

            Assert.Single(written);
            var shirt = Resource("ProductUniqueId", "P1", "ProductResource", 0);
            // The mime type follows the extension, and the content identifier is the hex SHA-256
            // of the file's bytes, as Hash computes it.
            Assert.Equal(("shirt.svg", "image/svg+xml", Hash("<svg/>")), (shirt.GetField("ResourceFilename").Data, shirt.GetField("ResourceMimeType").Data, shirt.GetField("ResourceContentIdentifier").Data));
            Assert.Equal("<svg/>", Content(shirt));
            // care.txt is the second ProductResource link, following the order of the entry's
            // media.
            Assert.Equal(("care.txt", "text/plain"), (Resource("ProductUniqueId", "P1", "ProductResource", 1).GetField("ResourceFilename").Data, Resource("ProductUniqueId", "P1", "ProductResource", 1).GetField("ResourceMimeType").Data));
            Assert.Single(_container.Find("ItemUniqueId", "P1-M").OutboundLinks);
            Assert.Equal("shirt.svg", Resource("ItemUniqueId", "P1-M", "ItemResource", 0).GetField("ResourceFilename").Data);
            Assert.Equal("kit-v1", Resource("ProductKitUniqueId", "K1", "ProductKitResource", 0).GetField("ResourceContentIdentifier").Data);
        }

        [Fact]
        public void AnUnchangedFileIsNeitherUploadedNorAddedAgain()
        {
            Program.ImportProductMedia(_container, "en", new[] { Entry("P1", "shirt.svg") });
            var first = Resource("ProductUniqueId", "P1", "ProductResource", 0);

            Program.ImportProductMedia(_container, "en", new[] { Entry("P1", "shirt.svg") });

            var again = Resource("ProductUniqueId", "P1", "ProductResource", 0);
            Assert.Single(_container.Find("ProductUniqueId", "P1").OutboundLinks, link => link.LinkType.Id == "ProductResource");
            // The same id, version and file id show that the resource was neither saved again nor
            // its file uploaded again.
            Assert.Equal((first.Id, first.Version, first.GetField("ResourceFileId").Data), (again.Id, again.Version, again.GetField("ResourceFileId").Data));
        }

        [Fact]
        public void AChangedFileReplacesTheUploadAndTheOldFileIsDeleted()
        {
            Program.ImportProductMedia(_container, "en", new[] { Entry("P1", "shirt.svg") });
            var first = Resource("ProductUniqueId", "P1", "ProductResource", 0);
            File.WriteAllText(Path.Combine(_folder, "shirt.svg"), "<svg version='2'/>");

            Program.ImportProductMedia(_container, "en", new[] { Entry("P1", "shirt.svg") });

            var replaced = Resource("ProductUniqueId", "P1", "ProductResource", 0);
            // The resource is updated in place, keeping its id while its content and hash change.
            Assert.Equal(first.Id, replaced.Id);
            Assert.Equal(("<svg version='2'/>", Hash("<svg version='2'/>")), (Content(replaced), replaced.GetField("ResourceContentIdentifier").Data));
            // The old upload is gone: GetFile returns null for an id no longer stored.
            Assert.Null(_container.Manager().UtilityService.GetFile((int)first.GetField("ResourceFileId").Data));
        }

        [Fact]
        public void ADroppedFileLosesItsLinkAndItsResource()
        {
            Program.ImportProductMedia(_container, "en", new[] { Entry("P1", "shirt.svg", "care.txt") });
            var care = Resource("ProductUniqueId", "P1", "ProductResource", 1);

            Program.ImportProductMedia(_container, "en", new[] { Entry("P1", "shirt.svg") });

            Assert.Single(_container.Find("ProductUniqueId", "P1").OutboundLinks, link => link.LinkType.Id == "ProductResource");
            // Looking up the old resource id finds nothing, so the entity is removed, not only
            // unlinked.
            Assert.Empty(_container.All(care.Id));
        }

        /// <summary>
        /// Urls starting with http are kept as they are; any other name is a file in the test's
        /// folder.
        /// </summary>
        private EntryMediaDto Entry(string code, params string[] files) =>
            new EntryMediaDto { ProductCode = code, Media = files.Select(file => new MediaDto { Url = file.StartsWith("http") ? file : Path.Combine(_folder, file) }).ToList<IMediaDto>() };

        /// <summary>
        /// The resource that the entity's n-th link of the link type points at.
        /// </summary>
        private Entity Resource(string uniqueField, string code, string linkType, int n) =>
            _container.All(_container.Find(uniqueField, code).OutboundLinks.Where(link => link.LinkType.Id == linkType).ElementAt(n).Target.Id).Single();

        private string Content(Entity resource) =>
            System.Text.Encoding.UTF8.GetString(_container.Manager().UtilityService.GetFile((int)resource.GetField("ResourceFileId").Data));

        private static string Hash(string content)
        {
            using (var sha256 = SHA256.Create())
            {
                // Each byte becomes two lowercase hex digits, so 32 hash bytes give 64 characters;
                // 0x0A gives 0a.
                return string.Concat(sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(content)).Select(x => x.ToString("x2")));
            }
        }
    }
}
