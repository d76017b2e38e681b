/*
 * Adapter contract with a single method that runs a terminal-server session. It reports what
 * happens through events covering screen requests, status, login, commands, policy, variable
 * replacement, file downloads, shell links and binary files. Handlers that are attached after an
 * event has already been raised do not receive that event.
 */
using System;
using ELVAZO.NetworkClient.Events;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient
{
    public interface INetworkClientAdapter
    {
        event EventHandler<InvalidCharSetEventArgs> InvalidCharSetEvent;
        event EventHandler<ContainerSizeRequestedEventArgs> ContainerSizeRequestedEvent;
        event EventHandler<RequestScreenEventArgs> RequestScreenEvent;
        event EventHandler<NetworkClientEventArgs> ShowStatusEvent;
        event EventHandler<NetworkClientEventArgs> LoggedOn;
        event EventHandler<NetworkClientEventArgs> ExecuteCommand;
        event EventHandler<NetworkClientEventArgs> ClearRememberedLogin;
        event EventHandler<NetworkClientEventArgs> PolicyReceived;
        event EventHandler<ReplaceVarsEventArgs> ReplaceVars;
        event EventHandler<NetworkClientEventArgs> FileDownloadStarted;
        event EventHandler<NetworkClientEventArgs> FileDownloadRecordReceived;
        event EventHandler<FileDownloadCompletedEventArgs> FileDownloadCompleted;

        event EventHandler<CreateShellLinkEventArgs> CreateShellLink;

        event EventHandler<BinaryFileLoadedEventArgs> BinaryFileLoaded;
        event EventHandler<BinaryFileRequestedEventArgs> BinaryFileRequested;

        void RunTerminalServerSession(SessionData sessionData);
    }
}
