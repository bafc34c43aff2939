/*
 * IOException subtype with no extra state, so a full disk can be caught apart from other
 * IOExceptions; it passes the message and inner exception on to IOException.
 */
using System;

namespace TELRAVIK.Domain.Exceptions
{
    [Serializable]
    public class DiskFullIOExpection : System.IO.IOException
    {
        public DiskFullIOExpection(String message) : base(message) { }

        public DiskFullIOExpection(String message, Exception inner) : base(message, inner) { }
    }
}   
