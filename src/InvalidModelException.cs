/*
 * Defines an exception for an invalid model, always carrying a message and optionally an inner
 * cause.
 */
using System;

namespace Prinerio.Storefront.Connector.InriverPmc.Import
{
    public class InvalidModelException : Exception
    {
        public InvalidModelException(string message) : base(message)
        {
        }

        public InvalidModelException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
