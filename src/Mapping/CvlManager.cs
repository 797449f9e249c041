/*
 * Adds values to lists of values in the remote model, reusing an existing entry when its key or
 * its text in the given culture already matches. Each list's definition and values are fetched
 * once per instance and cached, and new values are appended to the cache, so repeated calls add no
 * duplicates. Keys are normalized first and the resulting key is returned for storing in a field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using inRiver.Remoting;
using inRiver.Remoting.Objects;
using Prinerio.Storefront.Connector.InriverPmc.Import.Extensions;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Mapping
{
    public class CvlManager : ICvlManager
    {
        private readonly IinRiverManager _inRiverManager;
        private readonly List<CultureInfo> _allLanguages;
        /// <summary>
        /// Cache keyed by list id; it never refreshes, so values added elsewhere after the first
        /// fetch are not seen by this instance.
        /// </summary>
        private readonly Dictionary<string, CvlWrapper> _cvlWrappers = new Dictionary<string, CvlWrapper>();

        public CvlManager(IinRiverManager inRiverManager)
        {
            _inRiverManager = inRiverManager ?? throw new ArgumentNullException(nameof(inRiverManager));
            // Languages are loaded once here; both the culture check and new locale strings use
            // this list.
            _allLanguages = inRiverManager.UtilityService.GetAllLanguages();
        }

        public string Add(string cvl, string key, string value, CultureInfo cultureInfo)
        {
            if (cvl == null)
            {
                throw new ArgumentNullException(nameof(cvl));
            }

            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (cultureInfo == null)
            {
                throw new ArgumentNullException(nameof(cultureInfo));
            }

            if (!_allLanguages.Contains(cultureInfo))
            {
                throw new InvalidCultureException($"Specified culture [" + cultureInfo.Name +
                                                  "] not available in PMC");
            }

            key = NormalizeKey(key);

            var cachedCvl = GetCachedOrNewCvlWrapper(cvl);
            var existingValue = cachedCvl.GetExistingValueOrNull(key, value, cultureInfo);

            if (existingValue != null)
            {
                // An existing locale-string entry lacking text in this culture gets it filled in
                // and saved, so one key is shared across languages.
                if (cachedCvl.Definition.DataType.Equals(DataType.LocaleString) && string.IsNullOrEmpty(((LocaleString)existingValue.Value)[cultureInfo]))
                {
                    ((LocaleString)existingValue.Value)[cultureInfo] = value;
                    _inRiverManager.ModelService.UpdateCVLValue(existingValue);
                }

                // Returns the stored key, which can differ from the normalized key when the match
                // was by text.
                return existingValue.Key;
            }

            var newValue = new CVLValue
            {
                CVLId = cvl,
                Key = key,
                Value = GetValue(value, cultureInfo, cachedCvl.Definition.DataType)
            };

            var addedValue = _inRiverManager.ModelService.AddCVLValue(newValue);

            // Appended so later calls for the same key on this instance find it.
            cachedCvl.Values.Add(addedValue);

            return key;
        }

        /// <summary>
        /// After the ascii conversion it lower-cases, keeps letters, digits and whitespace,
        /// title-cases and drops spaces; for example "blue sky-2" becomes "blue sky2", then "Blue
        /// Sky2", then "BlueSky2".
        /// </summary>
        protected virtual string NormalizeKey(string key)
        {
            key = new string(key.ConvertToAscii()
                .ToLower()
                .Where(x => char.IsLetterOrDigit(x) || char.IsWhiteSpace(x))
                .ToArray());

            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(key)
                .Replace(" ", String.Empty);
        }

        /// <summary>
        /// String lists store the text itself; any other data type gets a locale string over all
        /// languages with only this culture set.
        /// </summary>
        private object GetValue(string value, CultureInfo cultureInfo, string dataType)
        {
            if (dataType == DataType.String)
            {
                return value;
            }

            if (cultureInfo == null)
            {
                throw new ArgumentNullException(nameof(cultureInfo));
            }

            return new LocaleString(_allLanguages)
            {
                [cultureInfo] = value
            };
        }

        private CvlWrapper GetCachedOrNewCvlWrapper(string cvlName)
        {
            if (_cvlWrappers.TryGetValue(cvlName, out CvlWrapper cachedCvl))
            {
                return cachedCvl;
            }

            var definition = _inRiverManager.ModelService.GetCVL(cvlName);
            if (definition == null)
            {
                throw new ArgumentException("$No CVL found matching " + cvlName, nameof(cvlName));
            }

            // A null value list becomes an empty list so later lookups and appends work.
            var values = _inRiverManager.ModelService.GetCVLValuesForCVL(cvlName, false);

            return _cvlWrappers[cvlName] = new CvlWrapper
            {
                Definition = definition, Values = values ?? new List<CVLValue>()
            };
        }

        private class CvlWrapper
        {
            public CVL Definition { get; set; }
            public List<CVLValue> Values { get; set; }

            public CVLValue GetExistingValueOrNull(string key, string value, CultureInfo cultureInfo)
            {
                // A key match wins over a text match; both ignore case.
                var valueByKey = this.Values.FirstOrDefault(cvlValue => cvlValue.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase));
                if (valueByKey != null)
                {
                    return valueByKey;
                }

                // The text match reads this culture's text from locale strings, otherwise the
                // value's string form.
                return Values.FirstOrDefault(cvlValue => value.Equals(cvlValue.Value is LocaleString ? (cvlValue.Value as LocaleString)[cultureInfo] : cvlValue.Value.ToString(), StringComparison.InvariantCultureIgnoreCase));
            }
        }
    }
}
