/*
 * Serializable snapshot of a ValidationException's Message and AttributeName, and ToException
 * rebuilds a ValidationException with both. A subtype passed in, such as InternetException or
 * UserDeletedException, comes back as a plain ValidationException.
 */
using System;
using System.Runtime.Serialization;

namespace TELRAVIK.Domain.Exceptions.FaultException
{
    [DataContract]
    public class ValidationFaultException : BaseFaultException
    {
        public ValidationFaultException(ValidationException ex)
        {
            this.AttributeName = ex.AttributeName;
            this.Message = ex.Message;
        }

        [DataMember]
        public string AttributeName { get; set; }

        [DataMember]
        public string Message { get; set; }

        public override Exception ToException()
        {
            return new ValidationException(this.Message, this.AttributeName);
        }
    }
}
