/*
 * Serializable snapshot of a LicenseException's LicenseStatusTypeEnum, Message and UserId.
 * ToException uses the constructor that takes all three, so the status and UserId survive the
 * round trip but the inner exception does not. A LicenseException built without a status holds the
 * enum's default value, and that default is copied over unchanged.
 */
using TELRAVIK.Domain.Enums;
using System;
using System.Runtime.Serialization;

namespace TELRAVIK.Domain.Exceptions.FaultException
{
    [DataContract]
    public class LicenseFaultException : BaseFaultException
    {
        public LicenseFaultException(LicenseException ex)
        {
            this.LicenseStatusTypeEnum = ex.LicenseStatusTypeEnum;
            this.Message = ex.Message;
            this.UserId = ex.UserId;
        }

        [DataMember]
        public LicenseStatusTypeEnum LicenseStatusTypeEnum { get; set; }

        [DataMember]
        public String Message { get; set; }

        [DataMember]
        public int UserId { get; set; }

        public override Exception ToException()
        {
            return new LicenseException(this.Message, this.LicenseStatusTypeEnum, this.UserId);
        }
    }
}
