/*
 * Marks a property whose string value must exist in the field's list of values: on flush it adds
 * the value through the list manager when missing and stores the returned key in the field, while
 * mapping returns the stored key as is. Non-string values leave the field untouched.
 */
using inRiver.Remoting.Objects;
using StructureMap;
using System;
using System.Globalization;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Mapping
{
    public class AddCvlValueAttribute : EntityProcessingAttribute
    {
        public override void Flush(IContainer container, Field field, object value, CultureInfo cultureInfo)
        {
            var valueString = value as string;
            if (valueString == null)
            {
                return;
            }

            var languageInformation = container.GetInstance<ILanguageInformation>();
            var cvlManager = container.GetInstance<ICvlManager>();

            if (languageInformation == null)
            {
                throw new ArgumentNullException(nameof(languageInformation));
            }

            if (cvlManager == null)
            {
                throw new ArgumentNullException(nameof(cvlManager));
            }

            // The default language must be a valid culture name, or CultureInfo throws.
            var defaultCulture = new CultureInfo(languageInformation.DefaultLanguage);
            var isDefaultCulture = cultureInfo.Equals(defaultCulture);
            var sourceValue = valueString;

            // We're not in the default culture, so we need to open up the
            // field we're going to read from
            if (!isDefaultCulture)
            {
                // Outside the default culture the field's current key is used as lookup key, so a
                // translation joins the existing entry instead of creating a new key; with no key
                // yet, the text itself is used.
                sourceValue = field.Data as string ?? valueString;
            }

            field.Data = cvlManager.Add(
                field.FieldType.CVLId,
                sourceValue,
                valueString,
                cultureInfo);
        }

        public override object Map(IContainer container, Field field, CultureInfo cultureInfo)
        {
            return field.Data;
        }
    }
}
