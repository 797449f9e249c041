/*
 * Stand-in for the PMC remote API (see README.md): an entity with its header values, its fields
 * and, at the load levels that ask for them, its outbound links.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace inRiver.Remoting.Objects
{
    public class Entity
    {
        public int Id { get; set; }
        public EntityType EntityType { get; set; }
        public int? Completeness { get; set; }
        public int ChangeSet { get; set; }
        public string CreatedBy { get; set; }
        public DateTime DateCreated { get; set; }
        public Field DisplayDescription { get; set; }
        public Field DisplayName { get; set; }
        public DateTime LastModified { get; set; }
        public LoadLevel LoadLevel { get; set; }
        public string Locked { get; set; }
        public int? MainPictureId { get; set; }
        public string MainPictureUrl { get; set; }
        public string ModifiedBy { get; set; }

        /// <summary>
        /// 0 for an entity the server never saved; each save raises it.
        /// </summary>
        public int Version { get; set; }
        public string FieldSetId { get; set; }
        public List<Field> Fields { get; set; } = new List<Field>();
        public List<Link> OutboundLinks { get; set; } = new List<Link>();

        /// <summary>
        /// A new, unsaved entity with one empty field for each field type of the entity type.
        /// </summary>
        public static Entity CreateEntity(EntityType entityType)
        {
            return new Entity
            {
                EntityType = entityType,
                Fields = entityType.FieldTypes.Select(fieldType => new Field { FieldType = fieldType }).ToList()
            };
        }

        /// <summary>
        /// Null when the entity has no field of that field type.
        /// </summary>
        public Field GetField(string fieldTypeId)
        {
            return Fields.FirstOrDefault(field => field.FieldType.Id == fieldTypeId);
        }
    }
}
