/*
 * ValidationException subtype without a UserId. None of its constructors sets AttributeName, so it
 * stays null unless assigned later.
 */
using System;

namespace TELRAVIK.Domain.Exceptions
{
    [Serializable]
    public class UserDeletedException : ValidationException
    {
        public UserDeletedException(string message) : base(message) { }

        public UserDeletedException(string message, Exception inner) : base(message, inner) { }
    }
}
