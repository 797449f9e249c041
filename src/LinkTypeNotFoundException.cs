/*
 * Defines a serializable exception for a link type that cannot be found, with the four standard
 * exception constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Prinerio.Storefront.Connector.InriverPmc.Import
{
    [Serializable]
    public class LinkTypeNotFoundException : Exception
    {
        public LinkTypeNotFoundException()
        {
        }

        public LinkTypeNotFoundException(string message) : base(message)
        {
        }

        public LinkTypeNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Runs on deserialization, which the Serializable mark allows, restoring the message and
        /// inner exception.
        /// </summary>
        protected LinkTypeNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
