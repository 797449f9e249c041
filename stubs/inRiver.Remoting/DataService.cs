/*
 * Stand-in for the PMC remote API (see README.md): the data service of the in-memory server. The
 * store keeps its own copies of entities: what a call returns is a copy, and a client's object
 * changes nothing until it is saved. A save gives a new entity its id and raises the version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using inRiver.Remoting.Objects;

namespace inRiver.Remoting
{
    /// <summary>
    /// This stub keeps every entity and link in the in-process Store and locks it for each call,
    /// unlike the PMC remote API, whose DataService sends each call to the PMC server.
    /// </summary>
    public class DataService
    {
        private readonly Store _store;

        internal DataService(Store store)
        {
            _store = store;
        }

        /// <summary>
        /// Entities with a field that equals the value of any criterion (Join.Or); a query without
        /// criteria finds nothing.
        /// </summary>
        public List<Entity> Search(Query.Query query, LoadLevel loadLevel)
        {
            lock (_store)
            {
                // Each criterion is matched only by equal text forms, ignoring any operator it
                // carries and the query's join, unlike the PMC server, which applies both.
                return _store.Entities.Values
                    .Where(entity => query.Criteria.Any(criteria =>
                        entity.GetField(criteria.FieldTypeId) is Field field && Equals(field.Data?.ToString(), criteria.Value?.ToString())))
                    .Select(entity => Read(entity, loadLevel))
                    .ToList();
            }
        }

        public List<Entity> GetEntities(List<int> ids, LoadLevel loadLevel)
        {
            lock (_store)
            {
                return ids.Distinct()
                    .Where(_store.Entities.ContainsKey)
                    .Select(id => Read(_store.Entities[id], loadLevel))
                    .ToList();
            }
        }

        public Entity AddEntity(Entity entity)
        {
            lock (_store)
            {
                var stored = Copy(entity);
                stored.Id = _store.NextId();
                return Save(stored);
            }
        }

        public Entity UpdateEntity(Entity entity)
        {
            lock (_store)
            {
                return Save(Copy(entity), GetStored(entity.Id).Version);
            }
        }

        /// <summary>
        /// Sets the given fields on the entity each field names and returns that entity.
        /// </summary>
        public Entity UpdateFieldsForEntity(List<Field> fields)
        {
            lock (_store)
            {
                var stored = Copy(GetStored(fields.First().EntityId));
                foreach (var field in fields)
                {
                    stored.GetField(field.FieldType.Id).Data = ((Field)field.Clone()).Data;
                }

                return Save(stored, stored.Version);
            }
        }

        /// <summary>
        /// Deletes the entity and every link from, to or through it.
        /// </summary>
        public bool DeleteEntity(int id)
        {
            lock (_store)
            {
                GetStored(id);
                _store.Entities.Remove(id);
                foreach (var link in _store.Links.Values.Where(link => link.SourceId == id || link.TargetId == id || link.LinkEntityId == id).ToList())
                {
                    _store.Links.Remove(link.Id);
                }

                return true;
            }
        }

        /// <summary>
        /// Source, target and link entity must be saved entities.
        /// </summary>
        public void AddLinks(List<Link> links)
        {
            lock (_store)
            {
                foreach (var link in links)
                {
                    var stored = new StoredLink
                    {
                        Id = _store.NextId(),
                        LinkTypeId = link.LinkType.Id,
                        SourceId = GetStored(link.Source.Id).Id,
                        TargetId = GetStored(link.Target.Id).Id,
                        LinkEntityId = link.LinkEntity == null ? (int?)null : GetStored(link.LinkEntity.Id).Id
                    };
                    _store.Links[stored.Id] = stored;
                }
            }
        }

        public void DeleteLinks(List<int> linkIds)
        {
            lock (_store)
            {
                linkIds.ForEach(id => _store.Links.Remove(id));
            }
        }

        private Entity GetStored(int id)
        {
            if (!_store.Entities.TryGetValue(id, out var entity))
            {
                throw new ArgumentException($"Entity {id} not found");
            }

            return entity;
        }

        private Entity Save(Entity entity, int version = 0)
        {
            entity.Version = version + 1;
            entity.LastModified = DateTime.Now;
            entity.Fields.ForEach(field => field.EntityId = entity.Id);
            _store.Entities[entity.Id] = entity;
            return Read(entity, LoadLevel.DataOnly);
        }

        private Entity Read(Entity entity, LoadLevel loadLevel)
        {
            var copy = Copy(entity);
            copy.LoadLevel = loadLevel;
            // Both linked load levels fill only OutboundLinks in this stub, unlike the PMC server,
            // where DataAndLinks also loads the entity's inbound links.
            if (loadLevel != LoadLevel.DataOnly)
            {
                copy.OutboundLinks = _store.Links.Values
                    .Where(link => link.SourceId == entity.Id)
                    .OrderBy(link => link.Id)
                    .Select(link => new Link
                    {
                        Id = link.Id,
                        LinkType = _store.LinkTypes.First(linkType => linkType.Id == link.LinkTypeId),
                        Source = Header(link.SourceId),
                        Target = Header(link.TargetId),
                        LinkEntity = link.LinkEntityId.HasValue ? Header(link.LinkEntityId.Value) : null
                    })
                    .ToList();
            }

            return copy;
        }

        private Entity Header(int id)
        {
            var entity = _store.Entities[id];
            return new Entity { Id = id, EntityType = entity.EntityType, Version = entity.Version };
        }

        private static Entity Copy(Entity entity)
        {
            return new Entity
            {
                Id = entity.Id,
                EntityType = entity.EntityType,
                Version = entity.Version,
                DateCreated = entity.DateCreated,
                LastModified = entity.LastModified,
                Fields = entity.Fields.Select(field => (Field)field.Clone()).ToList()
            };
        }
    }
}
