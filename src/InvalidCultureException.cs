/*
 * Defines the exception raised when a culture is not among the system's languages; CvlManager.Add
 * throws it before any list lookup or write. It offers the standard exception constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Prinerio.Storefront.Connector.InriverPmc.Import
{
    public class InvalidCultureException : Exception
    {
        public InvalidCultureException()
        {
        }

        public InvalidCultureException(string message) : base(message)
        {
        }

        public InvalidCultureException(string message, Exception inner) : base(message, inner)
        {
        }

        protected InvalidCultureException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
