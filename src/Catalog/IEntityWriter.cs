/*
 * Saves a raw or mapped entity and returns the stored Entity with its id.
 */
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public interface IEntityWriter
    {
        Entity AddOrUpdate(Entity entity);
        Entity AddOrUpdate(BaseEntity baseEntity);
    }
}
