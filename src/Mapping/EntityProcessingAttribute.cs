/*
 * Base for property attributes that take over mapping: Map turns field data into a property value,
 * Flush writes a value into the field.
 */
using inRiver.Remoting.Objects;
using StructureMap;
using System;
using System.Globalization;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Mapping
{
    public abstract class EntityProcessingAttribute : Attribute
    {
        public abstract void Flush(IContainer container, Field field, object value, CultureInfo cultureInfo);

        public abstract object Map(IContainer container, Field field, CultureInfo cultureInfo);
    }
}
