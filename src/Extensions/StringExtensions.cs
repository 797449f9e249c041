/*
 * String helpers for building list value keys. ConvertToAscii folds accented letters to their
 * ASCII base letter and drops every character that has no ASCII form.
 */
using System.Linq;
using System.Text;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// For example "Blå" becomes "Bla"; the decomposed accents and letters such as "ø" are
        /// dropped.
        /// </summary>
        public static string ConvertToAscii(this string source)
        {
            return new string(source.Normalize(NormalizationForm.FormD).Where(x => x < 128).ToArray());
        }
    }
}
