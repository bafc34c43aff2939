/*
 * ServiceException subtype with no extra state, passing on the message and an optional inner
 * exception.
 */
using System;

namespace TELRAVIK.Domain.Exceptions
{
    public class ParserException : ServiceException
    {
        public ParserException(string message) : base(message) { }
        public ParserException(string message, Exception inner) : base(message, inner) { }
    }
}
