/*
 * Maps a PMC Entity to a typed BaseEntity subtype for one language, with Flush as the counterpart
 * call on a typed entity.
 */
using inRiver.Remoting.Objects;
using Prinerio.Storefront.Connector.InriverPmc.Import.Catalog;
using System.Globalization;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Mapping
{
    public interface IEntityMapper
    {
        TEntity Map<TEntity>(Entity pmcEntity, CultureInfo language)
            where TEntity : BaseEntity, new();

        void Flush<TEntity>(TEntity entity) where TEntity : BaseEntity;
    }
}
