/*
 * Lists the fields of an already stored entity whose values differ from the copy it was loaded as,
 * pairing each current field with the original field of the same field type id. The method is an
 * iterator, so its argument checks run only when enumeration starts, not when it is called.
 */
using System.Collections.Generic;
using System.Linq;
using inRiver.Remoting.Objects;
using Prinerio.Storefront.Connector.InriverPmc.Import.Catalog;
using System;

namespace Prinerio.Storefront.Connector.InriverPmc.Import
{
    public class DefaultEntityChangeResolver : IEntityChangeResolver
    {
        public IEnumerable<Field> GetChangedFields(BaseEntity baseEntity)
        {
            if (baseEntity == null)
            {
                throw new ArgumentNullException("baseEntity");
            }

            if (baseEntity.GetEntity() == null || baseEntity.GetOriginalEntity() == null)
            {
                throw new ArgumentException("DefaultEntityChangeResolver.GetChangedFields can only be used on existing entities");
            }

            // A version of 0 is rejected like a missing original, since there is nothing stored to
            // compare with.
            if (baseEntity.GetEntity().Version == 0)
            {
                throw new ArgumentException("DefaultEntityChangeResolver.GetChangedFields can only be used on existing entities");
            }

            var fields = baseEntity.GetEntity().Fields.Select(x => new
            {
                CurrentField = x,
                OriginalField = baseEntity.GetOriginalEntity().Fields.FirstOrDefault(y => y.FieldType.Id == x.FieldType.Id)
            });

            foreach (var field in fields)
            {
                // When the original has no field of that type, the current value is compared
                // against null data.
                if (field.CurrentField.ValueHasBeenModified(field.OriginalField?.Data))
                {
                    yield return field.CurrentField;
                }
            }
        }
    }
}
