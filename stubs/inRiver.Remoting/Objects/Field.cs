/*
 * Stand-in for the PMC remote API (see README.md): a field's value for one entity. Locale strings
 * are copied and compared text by text.
 */
namespace inRiver.Remoting.Objects
{
    public class Field
    {
        public FieldType FieldType { get; set; }

        public int EntityId { get; set; }

        public object Data { get; set; }

        public object Clone()
        {
            return new Field
            {
                FieldType = FieldType,
                EntityId = EntityId,
                Data = Data is LocaleString localeString ? localeString.Clone() : Data
            };
        }

        public bool ValueHasBeenModified(object originalData)
        {
            if (Data is LocaleString localeString)
            {
                return !localeString.HasSameTexts(originalData as LocaleString);
            }

            return !Equals(Data, originalData);
        }
    }
}
