/*
 * Adds a localized key and value to a named CVL and returns a string.
 */
using System.Globalization;

namespace Prinerio.Storefront.Connector.InriverPmc.Import.Mapping
{
    public interface ICvlManager
    {
        string Add(string cvl, string key, string value, CultureInfo cultureInfo);
    }
}
