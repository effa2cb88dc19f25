/*
 * Exception carrying only a message and an optional inner exception; the SerializationInfo
 * constructor is what lets the Serializable type be deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.RSMF
{
    [Serializable]
    internal class RSMFEmptyFileException : Exception
    {
        internal RSMFEmptyFileException() : base()
        {
        }

        internal RSMFEmptyFileException(String message) : base(message)
        {
        }

        internal RSMFEmptyFileException(String message, System.Exception innerException) : base(message, innerException)
        {
        }

        internal RSMFEmptyFileException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
