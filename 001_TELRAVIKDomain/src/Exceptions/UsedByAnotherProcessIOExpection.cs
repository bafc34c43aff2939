/*
 * IOException subtype without extra state, so a file held by another process can be caught apart
 * from other IOExceptions.
 */
using System;

namespace TELRAVIK.Domain.Exceptions
{
    [Serializable]
    public class UsedByAnotherProcessIOExpection : System.IO.IOException
    {
        public UsedByAnotherProcessIOExpection(String message) : base(message) { }

        public UsedByAnotherProcessIOExpection(String message, Exception inner) : base(message, inner) { }
    }
}
