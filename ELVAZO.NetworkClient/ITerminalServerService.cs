/*
 * WCF service contract with two calls, login and answer, each sending SessionData and returning
 * SessionData.
 */
using System.ServiceModel;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient
{
    [ServiceContract]
    public interface ITerminalServerService
    {
        [OperationContract]
        SessionData PerformLogin(SessionData LoginData);

        [OperationContract]
        SessionData SendAnswer(SessionData SessionData);
    }
}
