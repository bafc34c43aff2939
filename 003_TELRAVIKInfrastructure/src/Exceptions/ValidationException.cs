/*
 * Exception type visible only inside this assembly. CompressionUtil raises it with a fixed message
 * when it can't rebuild an archive from text, and the protected constructor supports binary
 * deserialization.
 */
using System;

namespace TELRAVIK.Infrastructure.Exceptions
{
    [Serializable()]
    class ValidationException : Exception
    {
        public ValidationException()
        {

        }

        public ValidationException(string message) : base(message)
        {
        }

        public ValidationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected ValidationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {

        }
    }
}
