/*
 * Describes one running client session: its client configuration, login credentials, server
 * features, visibility and process. Process can only be set through SetProcess, and ToString joins
 * the configuration text with the login user id.
 */
using System.Diagnostics;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model
{
    public class SessionInfo
    {
        public ConfigClient ConfigClient { get; set; }
        public string LoginUserId { get; set; }
        public string LoginPassword { get; set; }
        public ServerFeature ServerFeatures { get; set; }
        public bool Hidden { get; set; }
        public int ProcessId { get; set; }
        public Process Process { get; private set; }

        public void SetProcess(Process process) => Process = process;

        public override string ToString()
            => ConfigClient.ToString() + " " + LoginUserId;
    }
}
