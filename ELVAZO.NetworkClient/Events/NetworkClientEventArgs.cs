/*
 * Base event data of the adapter and controller events: the session the event belongs to.
 */
using System;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    public class NetworkClientEventArgs : EventArgs
    {
        public SessionData SessionData { get; private set; }

        public NetworkClientEventArgs(SessionData sessionData)
        {
            this.SessionData = sessionData;
        }
    }
}
