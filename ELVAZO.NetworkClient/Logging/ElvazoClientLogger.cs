/*
 * Hands out IElvazoClientLog instances that write through log4net: Client at Info, Debug at Debug.
 */
using System;
using System.Globalization;
using log4net;

namespace ELVAZO.NetworkClient
{
    public static class ElvazoClientLogger
    {
        /// <summary>
        /// Each call wraps the log4net logger for the given type in a new Log instance.
        /// </summary>
        public static IElvazoClientLog GetLogger(Type type)
        {
            return new Log(LogManager.GetLogger(type));
        }

        private class Log : IElvazoClientLog
        {
            private readonly ILog log;

            public Log(ILog log)
            {
                this.log = log;
            }

            /// <summary>
            /// Client messages are written at log4net Info level and appear wherever Info is
            /// enabled.
            /// </summary>
            public void Client(object message) { log.Info(message); }
            public void ClientFormat(string format, params object[] args) { log.InfoFormat(CultureInfo.InvariantCulture, format, args); }
            public void Debug(object message) { log.Debug(message); }
            public void DebugFormat(string format, params object[] args) { log.DebugFormat(CultureInfo.InvariantCulture, format, args); }
            public void DebugException(Exception exception, object message) { log.Debug(message, exception); }
            public void DebugFormatException(Exception exception, string format, params object[] args)
            {
                if (log.IsDebugEnabled)
                {
                    // The check skips building the message when Debug is off. SystemStringFormat
                    // applies the invariant culture only when the message is rendered.
                    log.Debug(new log4net.Util.SystemStringFormat(CultureInfo.InvariantCulture, format, args), exception);
                }
            }
        }
    }
}
