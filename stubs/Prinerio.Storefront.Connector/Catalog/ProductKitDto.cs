/*
 * Stand-in for the storefront connector framework (see README.md): a product kit record, its
 * groups naming the records of the products and items in it. Plain classes the host fills.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Catalog
{
    public interface IProductKitDto
    {
        string RecordId { get; }

        IReadOnlyCollection<IProductKitGroup> ProductKitGroups { get; }
    }

    public interface IProductKitGroup
    {
        string GroupName { get; }

        IReadOnlyCollection<string> RecordIds { get; }
    }

    public class ProductKitDto : IProductKitDto
    {
        public string RecordId { get; set; }

        public IReadOnlyCollection<IProductKitGroup> ProductKitGroups { get; set; } = new List<IProductKitGroup>();
    }

    public class ProductKitGroup : IProductKitGroup
    {
        public string GroupName { get; set; }

        public IReadOnlyCollection<string> RecordIds { get; set; } = new List<string>();
    }
}
