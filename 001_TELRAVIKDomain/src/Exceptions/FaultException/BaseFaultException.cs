/*
 * Root for DataContract-serializable fault objects, each turning itself back into an exception
 * through ToException.
 */
using System;
using System.Runtime.Serialization;

namespace TELRAVIK.Domain.Exceptions.FaultException
{
    [DataContract]
    public abstract class BaseFaultException
    {
        public abstract Exception ToException();
    }
}
