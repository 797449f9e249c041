/*
 * Saves entities to the inRiver data service. Raw entities are added or updated whole. Wrapped
 * entities are first flushed, then added whole when new, or updated by sending only the fields the
 * change resolver reports, with progress logged either way.
 */
using System;
using System.Diagnostics;
using System.Linq;
using inRiver.Remoting;
using inRiver.Remoting.Objects;
using log4net;
using Prinerio.Storefront.Connector.InriverPmc.Import.Extensions;
using Prinerio.Storefront.Connector.Logging;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public class DefaultEntityWriter : IEntityWriter
    {
        readonly ILog _log;
        readonly IinRiverManager _inRiverManager;
        readonly IEntityChangeResolver _entityChangeResolver;
        readonly ILogMessageBuilder _logMessageBuilder;

        public DefaultEntityWriter(
            IinRiverManager inRiverManager,
            IEntityChangeResolver entityChangeResolver,
            IStorefrontLoggerFactory storefrontLoggerFactory,
            ILogMessageBuilder logMessageBuilder)
        {
            _inRiverManager = inRiverManager;
            _entityChangeResolver = entityChangeResolver;
            _logMessageBuilder = logMessageBuilder;

            if (storefrontLoggerFactory == null)
            {
                throw new ArgumentNullException(nameof(storefrontLoggerFactory));
            }

            // The progress log is required; a factory without one fails construction.
            _log = storefrontLoggerFactory.ProgressLog ?? throw new ArgumentNullException(nameof(storefrontLoggerFactory) + ".ProgressLog");
        }

        /// <summary>
        /// Adds or updates an entity to the pmc service
        /// </summary>
        /// <param name="entity">The entity to save</param>
        /// <returns>The saved entity, from pmc service</returns>
        public Entity AddOrUpdate(Entity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // A Version of 0 marks an entity that was never saved, so it is added; any other
            // version updates the whole entity.
            if (entity.Version != 0)
            {
                return _inRiverManager.DataService.UpdateEntity(entity);
            }

            return _inRiverManager.DataService.AddEntity(entity);
        }

        /// <summary>
        /// Adds or updates an entity to the pmc service
        /// </summary>
        /// <param name="baseEntity">The entity to save</param>
        /// <returns>The saved entity, from pmc service</returns>
        public Entity AddOrUpdate(BaseEntity baseEntity)
        {
            if (baseEntity == null)
            {
                throw new ArgumentNullException(nameof(baseEntity));
            }

            // Flushing comes first, so the version check and the change detection run after the
            // entity mapper has handled the wrapper.
            baseEntity.Flush();

            if (baseEntity.GetEntity().Version == 0)
            {
                var savedEntity = _inRiverManager.DataService.AddEntity(baseEntity.GetEntity());

                _log.Info(_logMessageBuilder.Save(baseEntity, savedEntity));

                return savedEntity;
            }

            // Only changed fields are sent. When none changed, no service call is made and the
            // local entity is returned, logged as not saved.
            var fieldsToSave = _entityChangeResolver.GetChangedFields(baseEntity).ToList();

            if (fieldsToSave.Count == 0)
            {
                _log.Info(_logMessageBuilder.NotSaved(baseEntity));
                return baseEntity.GetEntity();
            }

            _log.Debug($"Saving {fieldsToSave.Count} fields for entity {baseEntity.GetEntity().Id}");

            // The per-field loop is guarded so its lookups and messages are skipped when debug
            // logging is off. The old value comes from the snapshot taken at Initialize.
            if (_log.IsDebugEnabled)
            {
                foreach (var field in fieldsToSave)
                {
                    _log.Debug($"Saving field '{field.FieldType.Id}', value changed from '{baseEntity.GetOriginalEntity().GetField(field.FieldType.Id)?.Data}' to '{field.Data}'");
                }
            }

            return _inRiverManager.DataService.UpdateFieldsForEntity(fieldsToSave);
        }
    }
}
