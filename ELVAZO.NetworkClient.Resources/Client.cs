using System;
using System.ServiceModel;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Resources
{
  /// <summary>
  /// Calls the Manager of the running sessions over its named pipe. Without a reachable Manager
  /// there are no other sessions: nothing is registered and none is found.
  /// </summary>
  internal static class Client
  {
    private static readonly IElvazoClientLog logger = ElvazoClientLogger.GetLogger(typeof(Client));

    private static T Call<T>(Func<IManager, T> call, T fallback)
    {
      ChannelFactory<IManager> factory = new ChannelFactory<IManager>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/ElvazoClientNET_Manager"));
      try
      {
        return call(factory.CreateChannel());
      }
      catch (Exception ex)
      {
        logger.DebugException(ex, "Der Manager ist nicht erreichbar.");
        return fallback;
      }
      finally
      {
        factory.Abort();
      }
    }

    public static bool RegisterInstance(SessionInfo info)
    {
      return Call(m => m.RegisterInstance(info), false);
    }

    public static SessionInfo GetInstanceByPid(int pid)
    {
      return Call(m => m.GetInstanceByPid(pid), null);
    }

    public static SessionInfo[] GetActiveSessions()
    {
      return Call(m => m.GetAllInstances(), new SessionInfo[0]);
    }
  }
}
