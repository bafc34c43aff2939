/*
 * Copies an EmailException's Message and UserId into DataContract members so they can be
 * serialized. ToException rebuilds an EmailException from those two values, so the rebuilt
 * exception has no inner exception or stack trace.
 */
using TELRAVIK.Domain.Enums;
using System;
using System.Runtime.Serialization;

namespace TELRAVIK.Domain.Exceptions.FaultException
{
    [DataContract]
    public class EmailFaultException : BaseFaultException
    {
        public EmailFaultException(EmailException ex)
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
            return new EmailException(this.Message, this.UserId);
        }
    }
}
