/*
 * Controller contract that ties an adapter, a view and a resource provider together through
 * settable properties. It starts programs from a command line or from a program name, start type
 * and function byte, and raises events around closing, login, sending fields and painting screens.
 */
using System;
using ELVAZO.NetworkClient.Events;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient
{
    public interface INetworkClientController
    {
        INetworkClientAdapter Adapter { get; set; }
        INetworkClientView View { get; set; }
        INetworkClientResourceProvider ResourceProvider { get; set; }
        void StartProgram(string commandLine);
        void StartProgramParm(string pgmName, ProgramStartType startType, byte lstFkt);
        /// <summary>
        /// This overload takes an extra fixIndex string.
        /// </summary>
        void StartProgramParm(string pgmName, ProgramStartType startType, byte lstFkt, string fixIndex);

        event EventHandler<NetworkClientEventArgs> Closing;
        event EventHandler<NetworkClientEventArgs> LoggedOn;
        event EventHandler<NetworkClientEventArgs> LoginCanceled;
        event EventHandler<NetworkClientEventArgs> BeforeSendingFields;
        event EventHandler<NetworkClientEventArgs> BeforePaintingScreen;
    }
}
