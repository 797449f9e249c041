/*
 * Stand-in for the PMC remote API (see README.md): the model's types, read from the model file,
 * and the load levels of a read.
 */
using System.Collections.Generic;

namespace inRiver.Remoting.Objects
{
    public class EntityType
    {
        public string Id { get; set; }

        public List<FieldType> FieldTypes { get; set; } = new List<FieldType>();
    }

    public class FieldType
    {
        public string Id { get; set; }

        /// <summary>
        /// One of the DataType names, such as String or CVL.
        /// </summary>
        public string DataType { get; set; }

        public string CVLId { get; set; }
    }

    public class LinkType
    {
        public string Id { get; set; }
    }

    public static class DataType
    {
        public const string String = "String";
        public const string LocaleString = "LocaleString";
        public const string CVL = "CVL";
    }

    public enum LoadLevel
    {
        DataOnly,
        DataAndLinks,
        DataAndOutboundLinks
    }
}
