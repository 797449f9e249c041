/*
 * Builds the fixed log texts for transforming, saving, skipping and deleting catalog entities,
 * each naming the runtime class of the entity. Depending on the operation the text carries a
 * caller-supplied code or a stored entity id.
 */
using Prinerio.Storefront.Connector.InriverPmc.Import.Catalog;
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc.Import
{
    public class LogMessageBuilder : ILogMessageBuilder
    {
        public string Transform(BaseEntity entity, string uniqueId)
        {
            return $"Content of type {GetTypeName(entity)} with code {uniqueId} transformed";
        }

        public string Save(BaseEntity baseEntity, Entity savedEntity)
        {
            return $"Content of type {GetTypeName(baseEntity)} with id {savedEntity.Id} saved";
        }

        public string NotSaved(BaseEntity entity)
        {
            // Reads the id from the wrapped stored entity, so that entity must be set.
            return $"Content of type {GetTypeName(entity)} with id {entity.GetEntity().Id} was not saved, no changes";
        }

        public string Delete(BaseEntity entity, string uniqueId)
        {
            return $"Content of type {GetTypeName(entity)} with code {uniqueId} deleted";
        }

        public string DeleteFailed(BaseEntity entity, string uniqueId)
        {
            return $"Content of type {GetTypeName(entity)} with code {uniqueId} could not be deleted";
        }

        /// <summary>
        /// Uses the runtime type, so a subclass passed as BaseEntity is reported by its own class
        /// name.
        /// </summary>
        private string GetTypeName(BaseEntity content)
        {
            return content.GetType().Name;
        }
    }
}
