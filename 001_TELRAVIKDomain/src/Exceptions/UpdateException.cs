/*
 * Serializable exception with no state beyond the message and an optional inner exception.
 */
using System;

namespace TELRAVIK.Domain.Exceptions
{
    [Serializable]
    public class UpdateException : Exception
    {
        public UpdateException(string message) : base(message) { }
        public UpdateException(string message, Exception inner) : base(message, inner) { }
    }
}
