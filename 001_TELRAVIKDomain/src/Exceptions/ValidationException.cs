/*
 * ServiceException subtype that can name the attribute at fault in AttributeName, which only the
 * message-and-attribute constructor sets. InternetException and UserDeletedException build on it.
 */
using System;

namespace TELRAVIK.Domain.Exceptions
{
    [Serializable]
    public class ValidationException : ServiceException
    {
        public string AttributeName { get; set; }

        public ValidationException(string message) : base(message) { }

        public ValidationException(string message, string attributeName) : base(message) { this.AttributeName = attributeName; }

        public ValidationException(string message, Exception inner) : base(message, inner) { }
    }
}
