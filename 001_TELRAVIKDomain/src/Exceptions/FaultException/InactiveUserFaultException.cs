/*
 * Serializable snapshot of an InactiveUserException's Message and UserId. ToException rebuilds it
 * with the two-argument constructor, which drops the inner exception. Because the type derives
 * from UnauthorizedAccessException, the rebuilt exception can still be caught as one.
 */
using TELRAVIK.Domain.Enums;
using System;
using System.Runtime.Serialization;

namespace TELRAVIK.Domain.Exceptions.FaultException
{
    [DataContract]
    public class InactiveUserFaultException : BaseFaultException
    {
        public InactiveUserFaultException(InactiveUserException ex)
        {
            this.Message = ex.Message;
            this.UserId = ex.UserId;
        }

        [DataMember]
        public String Message { get; set; }

        [DataMember]
        public int UserId { get; set; }

        public override Exception ToException()
        {
            return new InactiveUserException(this.Message, this.UserId);
        }
    }
}
