/*
 * Stand-in for the PMC remote API (see README.md): a text per language.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace inRiver.Remoting.Objects
{
    public class LocaleString
    {
        private readonly Dictionary<CultureInfo, string> _texts = new Dictionary<CultureInfo, string>();

        public LocaleString()
        {
        }

        public LocaleString(List<CultureInfo> languages)
        {
            foreach (var language in languages)
            {
                _texts[language] = null;
            }
        }

        /// <summary>
        /// Null for a language that has no text.
        /// </summary>
        public string this[CultureInfo language]
        {
            get => _texts.TryGetValue(language, out var text) ? text : null;
            set => _texts[language] = value;
        }

        public override string ToString()
        {
            return string.Join(", ", _texts.Where(text => text.Value != null).Select(text => text.Key.Name + ": " + text.Value));
        }

        internal LocaleString Clone()
        {
            var clone = new LocaleString();
            foreach (var text in _texts)
            {
                clone._texts[text.Key] = text.Value;
            }

            return clone;
        }

        /// <summary>
        /// A missing text and an empty one count as the same.
        /// </summary>
        internal bool HasSameTexts(LocaleString other)
        {
            return other != null && _texts.Keys.Union(other._texts.Keys)
                .All(language => string.IsNullOrEmpty(this[language]) && string.IsNullOrEmpty(other[language]) || this[language] == other[language]);
        }
    }
}
