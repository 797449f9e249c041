/*
 * Stand-in for the PMC remote API (see README.md): a list of values (CVL) and one of its values,
 * a key with a text or a locale string.
 */
namespace inRiver.Remoting.Objects
{
    public class CVL
    {
        public string Id { get; set; }

        /// <summary>
        /// The data type of the values' text: String or LocaleString.
        /// </summary>
        public string DataType { get; set; }
    }

    public class CVLValue
    {
        public int Id { get; set; }

        public string CVLId { get; set; }

        public string Key { get; set; }

        public object Value { get; set; }

        internal CVLValue Clone()
        {
            var clone = (CVLValue)MemberwiseClone();
            clone.Value = Value is LocaleString localeString ? localeString.Clone() : Value;
            return clone;
        }
    }
}
