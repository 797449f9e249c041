/*
 * Extension helpers for inRiver entities. CloneEntity takes a snapshot copy of an entity's header
 * values and fields, and GetField and SetField look up a field by its field type id, throwing
 * instead of returning nothing or creating a field.
 */
using System;
using System.Linq;
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Extensions
{
    public static class EntityExtensions
    {
        /// <summary>
        /// Copies the header properties one by one and replaces each field with its own Clone
        /// result, so assigning Data on the live entity's fields afterwards leaves the copy's Field
        /// objects untouched. Outbound links are not copied.
        /// </summary>
        public static Entity CloneEntity(this Entity source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            return new Entity
            {
                Id = source.Id,
                EntityType = source.EntityType,
                Completeness = source.Completeness,
                ChangeSet = source.ChangeSet,
                CreatedBy = source.CreatedBy,
                DateCreated = source.DateCreated,
                DisplayDescription = source.DisplayDescription,
                DisplayName = source.DisplayName,
                LastModified = source.LastModified,
                LoadLevel = source.LoadLevel,
                Locked = source.Locked,
                MainPictureId = source.MainPictureId,
                MainPictureUrl = source.MainPictureUrl,
                ModifiedBy = source.ModifiedBy,
                Version = source.Version,
                FieldSetId = source.FieldSetId,
                Fields = source.Fields.Select(x => (Field) x.Clone()).ToList()
            };
        }

        /// <summary>
        /// Overwrites Data of an existing field only; a field type missing from the entity makes
        /// GetField throw, so nothing is added.
        /// </summary>
        public static void SetField(this Entity source, string fieldTypeId, object value)
        {
            source.GetField(fieldTypeId).Data = value;
        }

        public static Field GetField(this Entity source, string fieldTypeId)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (fieldTypeId == null)
            {
                throw new ArgumentNullException(nameof(fieldTypeId));
            }

            // Null and blank ids are told apart: null gives ArgumentNullException, while a
            // whitespace-only id gives ArgumentException.
            if (string.IsNullOrWhiteSpace(fieldTypeId))
            {
                throw new ArgumentException(nameof(fieldTypeId) + " must be specified", nameof(fieldTypeId));
            }

            // If two fields share a type id, the first one in the list wins.
            var field = source.Fields.FirstOrDefault(x => x.FieldType.Id == fieldTypeId);
            if (field == null)
            {
                throw new FieldNotFoundException("Field with FieldTypeId '" + fieldTypeId + "' was not found in entity of type '" + source.EntityType.Id + "'");
            }

            return field;
        }
    }
}
