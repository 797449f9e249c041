/*
 * Stand-in for the storefront connector framework (see README.md): the records that the
 * storefront hands to an import, as interfaces and the plain classes the host fills.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Setting;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public enum PropertyType
    {
        String,
        Integer,
        Long,
        Decimal,
        Boolean,
        DateTime
    }

    public interface IPropertyDto
    {
        string KeyName { get; }

        PropertyType PropertyType { get; }

        LanguageValues Value { get; }
    }

    public interface IVariationDto
    {
        string RecordId { get; }

        ICollection<IPropertyDto> Properties { get; }
    }

    public interface IProductDto
    {
        string RecordId { get; }

        string ExternalId { get; }

        ICollection<IVariationDto> Variations { get; }

        ICollection<IPropertyDto> Properties { get; }
    }

    public interface IProductDeletionDto
    {
        string RecordId { get; }
    }

    public interface IMediaDto
    {
        string Url { get; }

        /// <summary>
        /// The content's fingerprint when the storefront knows it, else empty.
        /// </summary>
        string ContentIdentifier { get; }
    }

    public interface IEntryMediaDto
    {
        /// <summary>
        /// The code of the product, item or kit that the media belong to.
        /// </summary>
        string ProductCode { get; }

        ICollection<IMediaDto> Media { get; }
    }

    public class PropertyDto : IPropertyDto
    {
        public string KeyName { get; set; }

        public PropertyType PropertyType { get; set; }

        public LanguageValues Value { get; set; }
    }

    public class VariationDto : IVariationDto
    {
        public string RecordId { get; set; }

        public ICollection<IPropertyDto> Properties { get; set; } = new List<IPropertyDto>();
    }

    public class ProductDto : IProductDto
    {
        public string RecordId { get; set; }

        public string ExternalId { get; set; }

        public ICollection<IVariationDto> Variations { get; set; } = new List<IVariationDto>();

        public ICollection<IPropertyDto> Properties { get; set; } = new List<IPropertyDto>();
    }

    public class ProductDeletionDto : IProductDeletionDto
    {
        public string RecordId { get; set; }
    }

    public class MediaDto : IMediaDto
    {
        public string Url { get; set; }

        public string ContentIdentifier { get; set; }
    }

    public class EntryMediaDto : IEntryMediaDto
    {
        public string ProductCode { get; set; }

        public ICollection<IMediaDto> Media { get; set; } = new List<IMediaDto>();
    }
}
