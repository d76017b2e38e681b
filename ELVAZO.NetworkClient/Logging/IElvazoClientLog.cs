/*
 * The client's log: Client messages tell the user's story of a session, Debug messages the details.
 */
using System;

namespace ELVAZO.NetworkClient
{
    public interface IElvazoClientLog
    {
        void Client(object message);
        void ClientFormat(string format, params object[] args);
        void Debug(object message);
        void DebugFormat(string format, params object[] args);
        void DebugException(Exception exception, object message);
        void DebugFormatException(Exception exception, string format, params object[] args);
    }
}
