/*
 * Serializable snapshot of a UserBlockedException's Message and UserId. ToException rebuilds a
 * UserBlockedException from those two values without the inner exception, and the result can still
 * be caught as UnauthorizedAccessException.
 */
using System;
using System.Runtime.Serialization;

namespace TELRAVIK.Domain.Exceptions.FaultException
{
    [DataContract]
    public class UserBlockedFaultException : BaseFaultException
    {

        public UserBlockedFaultException(UserBlockedException ex)
        {
            this.UserId = ex.UserId;
            this.Message = ex.Message;
        }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public int UserId { get; set; }

        public override Exception ToException()
        {
            return new UserBlockedException(this.Message,this.UserId);
        }
    }
}
