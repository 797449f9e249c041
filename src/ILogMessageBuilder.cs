/*
 * Builds log text for each import stage of an entity: transform, save, delete, failed delete and
 * not saved.
 */
using inRiver.Remoting.Objects;
using Prinerio.Storefront.Connector.InriverPmc.Import.Catalog;

namespace Prinerio.Storefront.Connector.InriverPmc.Import
{
    public interface ILogMessageBuilder
    {
        string Transform(BaseEntity entity, string uniqueId);

        string Save(BaseEntity baseEntity, Entity savedEntity);

        string Delete(BaseEntity entity, string uniqueId);

        string DeleteFailed(BaseEntity entity, string uniqueId);

        string NotSaved(BaseEntity entity);
    }
}
