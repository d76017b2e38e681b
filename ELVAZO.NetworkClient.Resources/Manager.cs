using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Windows.Forms;
using System.Reflection;
using System.Linq;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Resources
{
    /// <summary>
    /// One shared Manager instance holds the session list for all callers. Single concurrency
    /// serialises the service calls, but a tracked process's Exited event comes on a pool thread,
    /// so every access to the list locks it.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class Manager : IManager
    {
        /// <summary>
        /// One logger for the whole type; its category is Manager, taken from the static field
        /// initializer's declaring type.
        /// </summary>
        private static readonly IElvazoClientLog logger = ElvazoClientLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so that RegisterServer and UnregisterServer share it; it stays null until
        /// RegisterServer runs.
        /// </summary>
        private static ServiceHost host = null;
        /// <summary>
        /// Holds hidden and visible sessions together; the Hidden flag decides how duplicates are
        /// found and whether GetAllInstances returns an entry.
        /// </summary>
        private List<SessionInfo> instances = new List<SessionInfo>();

        /// <summary>
        /// Does no work and returns nothing; a call that completes shows that the pipe endpoint
        /// answers.
        /// </summary>
        public void Ping()
        {
        }

        public static void RegisterServer()
        {
            host = new ServiceHost(typeof(Manager), new Uri("net.pipe://localhost"));
            host.AddServiceEndpoint(typeof(IManager), new NetNamedPipeBinding(), "ElvazoClientNET_Manager");
            host.Open();
        }

        /// <summary>
        /// Throws NullReferenceException if RegisterServer has not run first.
        /// </summary>
        public static void UnregisterServer()
        {
            host.Close();
        }

        /// <summary>
        /// Returns true when the session was stored, and also when a hidden session for the same
        /// process id is already held; returns false only for a visible duplicate.
        /// </summary>
        public bool RegisterInstance(SessionInfo sessionInfo)
        {
            logger.Debug("Eine Registieranforderung wurde empfangen...");
            lock (instances)
            {
                SessionInfo instance = null;

                if (sessionInfo.Hidden)
                {
                    // A hidden session counts as a duplicate only when a hidden entry has the same
                    // process id; visible entries are ignored here.
                    instance = instances.FirstOrDefault(x => x.ProcessId == sessionInfo.ProcessId && x.Hidden);
                    if (instance != null)
                    {
                        logger.Debug("Es existiert bereits eine versteckte Session mit dieser ID...");
                        return true;
                    }
                }
                else
                {
                    // A visible duplicate needs server address, library, port, SSL flag, user id
                    // and password all equal to those of a visible entry; a session that differs
                    // in any one of them is added.
                    instance = instances.FirstOrDefault(x => x.ConfigClient.ServerAddress == sessionInfo.ConfigClient.ServerAddress
                                                        && x.ConfigClient.Library == sessionInfo.ConfigClient.Library
                                                        && x.ConfigClient.Port == sessionInfo.ConfigClient.Port
                                                        && x.ConfigClient.UseSsl == sessionInfo.ConfigClient.UseSsl
                                                        && x.LoginUserId == sessionInfo.LoginUserId
                                                        && x.LoginPassword == sessionInfo.LoginPassword
                                                        && !x.Hidden);
                }

                if (instance == null)
                {
                    logger.ClientFormat("Eine neue Session mit PID {0} wurde registiert ...", sessionInfo.ProcessId);
                    // PresentationConfig is cleared before the session is stored, so stored
                    // entries, and the sessions later returned from them, carry none.
                    sessionInfo.ConfigClient.PresentationConfig = null;
                    // Process.GetProcessById throws ArgumentException when no process has that id;
                    // the exception leaves the method before Add, so nothing is stored.
                    sessionInfo.SetProcess(Process.GetProcessById(sessionInfo.ProcessId));
                    // Without EnableRaisingEvents the Process object never raises Exited, and
                    // sessions of processes that quit would stay in the list.
                    sessionInfo.Process.EnableRaisingEvents = true;
                    sessionInfo.Process.Exited += new EventHandler(Process_Exited);
                    instances.Add(sessionInfo);
                    return true;
                }
                else
                {
                    logger.ClientFormat("Es existiert bereits eine sichtbare Session mit dieser Konfiguration...");
                    logger.ClientFormat("Es existiert bereits eine Session mit dieser ID...");
                    return false;
                }
            }
        }

        /// <summary>
        /// Runs when a registered process ends; it finds the entry whose Process is, by reference,
        /// the object that raised the event.
        /// </summary>
        private void Process_Exited(object sender, EventArgs e)
        {
            lock (instances)
            {
                SessionInfo instance = instances.FirstOrDefault(x => x.Process == (Process)sender);
                if (instance != null)
                {
                    // Reaching this line means the entry was still listed, so the process quit
                    // without calling RemoveInstance.
                    logger.ClientFormat("Die Session mit PID {0} hat sich nicht ordentlich abgemeldet...", instance.ProcessId);
                    // RemoveInstance takes the same lock again; Monitor locks are reentrant, so
                    // this nested call does not block.
                    RemoveInstance(instance);
                }
            }
        }

        public void RemoveInstance(SessionInfo sessionInfo)
        {
            lock (instances)
            {
                // Remove matches with SessionInfo's equality; if nothing matches, the list is
                // unchanged but the end message is still logged.
                instances.Remove(sessionInfo);
                logger.ClientFormat("Die Session mit PID {0} ist beendet...", sessionInfo.ProcessId);
                // Also true when the list was already empty, so any removal call on an empty list
                // ends the application too.
                if (instances.Count == 0)
                {
                    logger.ClientFormat("Es sind keine Sessions mehr vorhanden, der Manager wird beendet...");
                    Application.Exit();
                }
            }
        }

        public SessionInfo[] GetAllInstances()
        {
            logger.Debug("Die Liste der Sessions wurde angefordert...");

            lock (instances)
            {
                // Hidden sessions are left out, and the array is built inside the lock so callers
                // get a snapshot they can read after the lock is released.
                return instances.Where(x => !x.Hidden).ToArray();
            }
        }

        public SessionInfo GetInstanceByPid(int pid)
        {
            lock (instances)
            {
                // Unlike GetAllInstances, this also finds hidden sessions, and returns null when
                // no session has the id.
                return instances.FirstOrDefault(x => x.ProcessId == pid);
            }
        }
    }
}
