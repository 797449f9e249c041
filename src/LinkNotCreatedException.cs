/*
 * Defines an exception for a link that could not be created, carrying a message and optionally its
 * cause.
 */
using System;

namespace Prinerio.Storefront.Connector.InriverPmc.Import
{
    public class LinkNotCreatedException : Exception
    {
        public LinkNotCreatedException(string message) : base(message)
        {
        }

        public LinkNotCreatedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
