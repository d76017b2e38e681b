/*
 * WCF service contract for a registry of client sessions. Instances register and are removed with
 * SessionInfo, and can be listed or looked up by process id; Ping takes and returns nothing.
 */
using System.ServiceModel;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient
{
    [ServiceContract]
    public interface IManager
    {
        [OperationContract]
        void Ping();

        [OperationContract]
        bool RegisterInstance(SessionInfo sessionInfo);

        [OperationContract]
        void RemoveInstance(SessionInfo sessionInfo);

        [OperationContract]
        SessionInfo[] GetAllInstances();

        [OperationContract]
        SessionInfo GetInstanceByPid(int pid);
    }
}
