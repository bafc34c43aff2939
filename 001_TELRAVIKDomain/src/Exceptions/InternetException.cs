/*
 * ValidationException subtype. Its message-and-attribute constructor sets AttributeName after the
 * base call, while the other two constructors leave AttributeName null.
 */
using System;

namespace TELRAVIK.Domain.Exceptions
{
    public class InternetException : ValidationException
    {
        public InternetException(string message) : base(message) { }

        public InternetException(string message, string attributeName) : base(message) { this.AttributeName = attributeName; }

        public InternetException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
