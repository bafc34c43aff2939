/*
 * UnauthorizedAccessException subtype that records the UserId of the user involved, since both
 * constructors require it. UserBlockedFaultException copies its Message and UserId to carry it
 * across serialization.
 */
using System;

namespace TELRAVIK.Domain.Exceptions
{
    [Serializable]
    public class UserBlockedException : UnauthorizedAccessException
    {
        public int UserId { get; set; }

        public UserBlockedException(string message, int userId) : base(message)
        {
            this.UserId = userId;
        }

        public UserBlockedException(string message, Exception inner, int userId) : base(message, inner)
        {
            this.UserId = userId;
        }
    }
}
