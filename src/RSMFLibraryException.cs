/*
 * General library exception with the four usual constructors; the attachment header parser throws
 * it for a filename whose opening quote is never closed.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.RSMF
{
    [Serializable]
    internal class RSMFLibraryException : Exception
    {
        internal RSMFLibraryException() : base()
        {
        }

        internal RSMFLibraryException(String message) : base(message)
        {
        }

        internal RSMFLibraryException(String message, System.Exception innerException) : base(message, innerException)
        {
        }

        internal RSMFLibraryException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
