/*
 * The command line the client was started with cannot be read.
 */
using System;
using System.Runtime.Serialization;

namespace ELVAZO.NetworkClient.Exceptions
{
    /// <summary>
    /// Because this derives from NetworkClientException, handlers for that base type also catch it.
    /// </summary>
    [Serializable]
    public class ParseCommandLineException : NetworkClientException
    {
        public ParseCommandLineException() : this(null, null) { }
        public ParseCommandLineException(string message) : this(message, null) { }
        public ParseCommandLineException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// This is the deserialization constructor: it hands the stored state to the base so the
        /// exception can cross serialization boundaries.
        /// </summary>
        protected ParseCommandLineException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
