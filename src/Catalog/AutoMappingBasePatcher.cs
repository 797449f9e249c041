/*
 * Base for patchers that copy catalogue properties onto target objects by reflection. The public
 * Patch walks the transformed items lazily and, for each one, runs the subclass's Patch inside a
 * profiling step with the import context's language. Subclasses call Map to copy each property
 * whose key name matches a public property of the target and whose declared kind pairs with that
 * property's CLR type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.Setting;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Catalog
{
    public abstract class AutoMappingBasePatcher<TSource, TTarget> : IPatcher<TSource, TTarget>
    {
        protected abstract void Patch(TransformedItem<TSource, TTarget> transformedItem, string language);

        /// <summary>
        /// This is an iterator, so the null check and all patching run only when the result is
        /// enumerated, one item at a time.
        /// </summary>
        public IEnumerable<TransformedItem<TSource, TTarget>> Patch(ImportContext context, IEnumerable<TransformedItem<TSource, TTarget>> transformedItems, IRuntimeProfilingItem profilingItem)
        {
            if (transformedItems == null)
            {
                throw new ArgumentNullException(nameof(transformedItems));
            }

            foreach (var transformedItem in transformedItems)
            {
                yield return profilingItem.MonitorStep(() =>
                {
                    Patch(transformedItem, context.Language);
                    return transformedItem;
                });
            }
        }

        protected void Map(IEnumerable<IPropertyDto> properties, object target, string language)
        {
            // Property lookup is by exact name, so a property with KeyName Weight only reaches a
            // target property named Weight.
            var dictionaryOfPropInfo = target.GetType().GetProperties().ToDictionary(property => property.Name);

            foreach (var property in properties)
            {
                var propInfo = dictionaryOfPropInfo.GetValueOrDefault(property.KeyName);
                if (propInfo == null)
                {
                    continue;
                }

                // A null Value, or a null result for this language, is skipped, so the target
                // keeps its current value.
                var propertyValue = property.Value?.Get(language);

                if (propertyValue == null)
                {
                    continue;
                }

                // Each branch sets the value only when the declared kind and the CLR type agree.
                // For example, an Integer property with value "12" sets an int property to 12,
                // while an Integer property aimed at a string property sets nothing. Convert
                // throws when the value can't be converted.
                if (property.PropertyType == Common.Catalog.PropertyType.Integer && propInfo.PropertyType == typeof(int))
                {
                    propInfo.SetValue(target, Convert.ToInt32(propertyValue));
                }

                if (property.PropertyType == Common.Catalog.PropertyType.String && propInfo.PropertyType == typeof(string))
                {
                    propInfo.SetValue(target, Convert.ToString(propertyValue));
                }

                if (property.PropertyType == Common.Catalog.PropertyType.Boolean && propInfo.PropertyType == typeof(bool))
                {
                    propInfo.SetValue(target, Convert.ToBoolean(propertyValue));
                }

                if (property.PropertyType == Common.Catalog.PropertyType.DateTime && propInfo.PropertyType == typeof(DateTime))
                {
                    propInfo.SetValue(target, Convert.ToDateTime(propertyValue));
                }

                if (property.PropertyType == Common.Catalog.PropertyType.Decimal && propInfo.PropertyType == typeof(decimal))
                {
                    propInfo.SetValue(target, Convert.ToDecimal(propertyValue));
                }

                if (property.PropertyType == Common.Catalog.PropertyType.Long && propInfo.PropertyType == typeof(long))
                {
                    propInfo.SetValue(target, Convert.ToInt64(propertyValue));
                }
            }
        }
    }
}
