/*
 * The server refused the login; the controller asks again on a manual login.
 */
using System;
using System.Runtime.Serialization;

namespace ELVAZO.NetworkClient.Exceptions
{
    [Serializable]
    public class LoginFailedException : NetworkClientException
    {
        public LoginFailedException() : this(null, null) { }
        public LoginFailedException(string message) : this(message, null) { }
        public LoginFailedException(string message, Exception innerException) : base(message, innerException) { }
        protected LoginFailedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
