/*
 * A file is missing from the session cache or is out of date.
 */
using System;
using System.Runtime.Serialization;

namespace ELVAZO.NetworkClient.Exceptions
{
    [Serializable]
    public class NotInCacheException : NetworkClientException
    {
        public NotInCacheException() : this(null, null) { }
        public NotInCacheException(string message) : this(message, null) { }
        public NotInCacheException(string message, Exception innerException) : base(message, innerException) { }
        protected NotInCacheException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
