/*
 * Defines a serializable exception for a field that cannot be found, with the four standard
 * exception constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Prinerio.Storefront.Connector.InriverPmc.Import
{
    [Serializable]
    public class FieldNotFoundException : Exception
    {
        public FieldNotFoundException()
        {
        }

        public FieldNotFoundException(string message) : base(message)
        {
        }

        public FieldNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Runs on deserialization, which the Serializable mark allows, restoring the message and
        /// inner exception.
        /// </summary>
        protected FieldNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
