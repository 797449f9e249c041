/*
 * Copies values between remote entities and typed catalog entities by reflection: each public
 * property is matched to a field named by the field name resolver, and properties without a
 * matching field are skipped. Map creates and initializes a new entity, then reads fields into
 * properties; Flush writes properties back into the wrapped entity's fields. A processing
 * attribute on a property takes over both directions; otherwise locale strings are read and
 * written for the entity's culture.
 */
using System;
using System.Globalization;
using System.Reflection;
using Prinerio.Storefront.Connector.InriverPmc.Import.Catalog;
using Prinerio.Storefront.Connector.InriverPmc.Import.Naming;
using inRiver.Remoting.Objects;
using StructureMap;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Mapping
{
    public class DefaultEntityMapper : IEntityMapper
    {
        private readonly IFieldNameResolver _fieldNameResolver;
        private readonly IContainer _container;

        public DefaultEntityMapper(IFieldNameResolver fieldNameResolver, IContainer container)
        {
            _fieldNameResolver = fieldNameResolver ?? throw new ArgumentNullException(nameof(fieldNameResolver));
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public TEntity Map<TEntity>(Entity pmcEntity, CultureInfo language) where TEntity : BaseEntity, new()
        {
            var entity = new TEntity();
            // The entity gets the language before any property is read, and the loop reads the
            // culture back from it.
            entity.Initialize(this, pmcEntity, language);

            foreach (var property in typeof(TEntity).GetProperties())
            {
                MapProperty(property, pmcEntity, entity);
            }

            return entity;
        }

        public void Flush<TEntity>(TEntity entity) where TEntity : BaseEntity
        {
            // Uses the runtime type, so properties declared on subclasses are flushed too, while
            // Map walks only the type argument's properties.
            foreach (var property in entity.GetType().GetProperties())
            {
                FlushProperty(property, entity.GetEntity(), entity);
            }
        }

        private void MapProperty<TEntity>(PropertyInfo property, Entity pmcEntity, TEntity entity)
            where TEntity : BaseEntity, new()
        {
            if (!TryGetFieldByProperty(pmcEntity, property, out var field))
            {
                return;
            }

            object value;
            var customAttribute = property.GetCustomAttribute<EntityProcessingAttribute>();

            if (customAttribute != null)
            {
                value = customAttribute.Map(_container, field, entity.GetCulture());
            }
            else if (field.FieldType.DataType == DataType.LocaleString)
            {
                // A locale-string field with no data maps to null.
                value = (field.Data as LocaleString)?[entity.GetCulture()];
            }
            else
            {
                value = field.Data;
            }

            property.SetValue(entity, value);
        }

        private void FlushProperty<TEntity>(PropertyInfo property, Entity pmcEntity, TEntity entity)
            where TEntity : BaseEntity
        {
            if (!TryGetFieldByProperty(pmcEntity, property, out var field))
            {
                return;
            }

            var customAttribute = property.GetCustomAttribute<EntityProcessingAttribute>();

            if (customAttribute != null)
            {
                customAttribute.Flush(_container, field, property.GetValue(entity), entity.GetCulture());
                return;
            }

            if (field.FieldType.DataType == DataType.LocaleString)
            {
                // Creates an empty locale string when the field has none, so this culture's text
                // can be set.
                if (field.Data == null)
                {
                    field.Data = new LocaleString();
                }

                (field.Data as LocaleString)[entity.GetCulture()] = property.GetValue(entity)?.ToString();
                return;
            }

            // A null property leaves a list field's key unchanged rather than clearing it.
            if (field.FieldType.DataType == DataType.CVL)
            {
                var value = property.GetValue(entity);
                if (value == null)
                {
                    return;
                }

                field.Data = value;
                return;
            }

            // Any other data type is overwritten directly, null included.
            field.Data = property.GetValue(entity);
        }

        private bool TryGetFieldByProperty(Entity pmcEntity, PropertyInfo property, out Field field)
        {
            // With the default resolver, type Product and property Name look up field ProductName.
            var fieldName = _fieldNameResolver.GetFieldName(pmcEntity.EntityType, property.Name);
            field = pmcEntity.GetField(fieldName);
            return field != null;
        }
    }
}
