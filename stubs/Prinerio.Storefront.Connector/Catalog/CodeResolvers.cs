/*
 * Stand-in for the storefront connector framework (see README.md): how a storefront turns record
 * ids into the codes its PMC entities carry, and back. EmptyCodeResolver hands each code on as it
 * is, and a kit's code is its record id.
 */
namespace Prinerio.Storefront.Connector.Catalog
{
    public interface IProductCodeResolver
    {
        string ResolveCode(string recordId);

        string Resolve(string productCode);
    }

    public interface IVariationCodeResolver
    {
        string ResolveCode(string recordId);

        string Resolve(string productCode);

        string ResolveRecordId(string code);
    }

    public interface IProductKitCodeResolver
    {
        string ResolveCode<TDto>(TDto productKit) where TDto : IProductKitDto;

        string Resolve(string productCode);
    }

    public class EmptyCodeResolver : IProductCodeResolver, IVariationCodeResolver, IProductKitCodeResolver
    {
        public string ResolveCode(string recordId)
        {
            return recordId;
        }

        public string Resolve(string productCode)
        {
            return productCode;
        }

        public string ResolveRecordId(string code)
        {
            return code;
        }

        public string ResolveCode<TDto>(TDto productKit) where TDto : IProductKitDto
        {
            return productKit.RecordId;
        }
    }
}
