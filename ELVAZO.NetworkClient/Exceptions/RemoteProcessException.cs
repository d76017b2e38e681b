/*
 * An exception deriving from NetworkClientException that adds no fields of its own. Every
 * constructor forwards to the base class, and the protected serialization constructor together
 * with GetObjectData lets instances be serialized.
 */
using System;
using System.Runtime.Serialization;

namespace ELVAZO.NetworkClient.Exceptions
{
    [Serializable]
    public class RemoteProcessException : NetworkClientException
    {
        public RemoteProcessException() : this(null, null) { }
        public RemoteProcessException(string message) : this(message, null) { }
        public RemoteProcessException(string message, Exception innerException) : base(message, innerException) { }
        protected RemoteProcessException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        { base.GetObjectData(info, context); }
    }
}
