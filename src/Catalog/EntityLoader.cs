/*
 * Fetches existing entities from inRiver, either by a unique field's values or by entity id, and
 * returns them keyed by that value or id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using inRiver.Remoting;
using inRiver.Remoting.Objects;
using inRiver.Remoting.Query;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public class EntityLoader : IEntityLoader
    {
        readonly IinRiverManager _inRiverManager;
        
        public EntityLoader(IinRiverManager inRiverManager)
        {
            _inRiverManager = inRiverManager ?? throw new ArgumentNullException(nameof(inRiverManager));
        }
        
        public IDictionary<string, Entity> LoadEntities(IEnumerable<string> ids, string uniqueFieldName, LoadLevel loadLevel)
        {
            // Builds one equality criterion per distinct id and joins them with OR, so a single
            // search returns every match.
            var criterias = ids.Distinct().Select(id => new Criteria
                {
                    FieldTypeId = uniqueFieldName,
                    Operator = Operator.Equal,
                    Value = id
                })
                .ToList();
            var query = new Query
            {
                Criteria = criterias,
                Join = Join.Or
            };
            var entities = _inRiverManager.DataService.Search(query, loadLevel);
            // Keys are the unique field's Data as text. A duplicate value, or an entity without
            // that field, makes ToDictionary throw.
            return entities.ToDictionary(entity =>
                entity.Fields.FirstOrDefault(y => y.FieldType.Id.Equals(uniqueFieldName))?.Data?.ToString());
        }

        public IDictionary<int, Entity> LoadEntities(IEnumerable<int> ids, LoadLevel loadLevel)
        {
            var entities = _inRiverManager.DataService.GetEntities(ids.ToList(), loadLevel);

            return entities.ToDictionary(entity => entity.Id);
        }
    }
}
