/*
 * Serializable snapshot holding only an UnauthorizedAccessException's Message. ToException always
 * returns a plain UnauthorizedAccessException, so a subtype passed in, such as
 * UserBlockedException, comes back as the base type and loses its UserId.
 */
using System;
using System.Runtime.Serialization;

namespace TELRAVIK.Domain.Exceptions.FaultException
{
    [DataContract]
    public class UnauthorizedAccessFaultException : BaseFaultException
    {

        public UnauthorizedAccessFaultException(UnauthorizedAccessException ex)
        {
            this.Message = ex.Message;
        }

        [DataMember]
        public string Message { get; set; }

        public override Exception ToException()
        {
            return new UnauthorizedAccessException(this.Message);
        }
    }
}
