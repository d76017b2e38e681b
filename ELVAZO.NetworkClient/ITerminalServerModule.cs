/*
 * Module contract that starts a session and raises screen and message-box requests as events; its
 * settable TerminalServerAPI supplies WaitForAnswer.
 */
using System;
using ELVAZO.NetworkClient.Events;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient
{
    public interface ITerminalServerModule
    {
        ITerminalServerAPI TerminalServerAPI { get; set; }
        event EventHandler<RequestScreenEventArgs> RequestScreenEvent;
        event EventHandler<NetworkClientEventArgs> RequestMessageBoxEvent;
        void StartSession(SessionData SessionData);
    }
}
