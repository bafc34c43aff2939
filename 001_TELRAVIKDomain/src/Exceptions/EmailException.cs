/*
 * Exception that can carry the UserId of the affected user. UserId stays 0 unless the
 * message-and-UserId constructor is used, and EmailFaultException rebuilds the exception through
 * that constructor.
 */
using System;

namespace TELRAVIK.Domain.Exceptions
{
    [Serializable]
    public class EmailException : Exception
    {
        public int UserId { get; set; }

        public EmailException(string message) : base(message) { }

        public EmailException(string message, Exception inner) : base(message, inner) { }

        public EmailException(string message, int UserId) : base(message)
        {
            this.UserId = UserId;
        }
    }
}
