/*
 * Serializable snapshot holding only a UserDeletedException's Message. ToException rebuilds the
 * exception from that message, which leaves its inherited AttributeName null and drops any inner
 * exception.
 */
using System;
using System.Runtime.Serialization;

namespace TELRAVIK.Domain.Exceptions.FaultException
{
    [DataContract]
    public class UserDeletedFaultException : BaseFaultException
    {
        public UserDeletedFaultException(UserDeletedException ex)
        {
            this.Message = ex.Message;
        }

        [DataMember]
        public string Message { get; set; }

        public override Exception ToException()
        {
            return new UserDeletedException(this.Message);
        }
    }
}
