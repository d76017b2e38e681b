/*
 * Base of the client's own exceptions.
 */
using System;
using System.Runtime.Serialization;

namespace ELVAZO.NetworkClient.Exceptions
{
    [Serializable]
    public class NetworkClientException : Exception
    {
        /// <summary>
        /// The shorter constructors chain to the two-argument one, passing null for whatever is
        /// missing, so every path ends in Exception(message, innerException).
        /// </summary>
        public NetworkClientException() : this(null, null) { }
        public NetworkClientException(string message) : this(message, null) { }
        public NetworkClientException(string message, Exception innerException) : base(message, innerException) { }
        protected NetworkClientException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
