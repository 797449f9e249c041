/*
 * Stand-in for the storefront connector framework (see README.md): the fingerprint of a file's
 * content, as the hex of its SHA-256 hash.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Prinerio.Storefront.Connector.Common
{
    public interface IContentIdentifierHasher
    {
        string GenerateHash(Stream stream);
    }

    public class ContentIdentifierHasher : IContentIdentifierHasher
    {
        public string GenerateHash(Stream stream)
        {
            using (var sha256 = SHA256.Create())
            {
                return BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}

namespace Prinerio.Storefront.Connector.Common.Setting
{
    using System.Collections.Generic;

    /// <summary>
    /// A record property's value per language, keyed by culture name.
    /// </summary>
    public class LanguageValues : Dictionary<string, string>
    {
        /// <summary>
        /// Null when the value has no text in that language.
        /// </summary>
        public object Get(string language)
        {
            return TryGetValue(language, out var value) ? value : null;
        }
    }
}
