/*
 * Keeps the saved connections, the one used last, and the sessions open at runtime. XmlSerializer
 * writes only the first two. ActiveSessions carries XmlIgnore and the constructor creates it
 * empty, so it never survives a save and load. After an XML round trip, LastUsedConfiguration is a
 * separate instance from the matching list entry.
 */
using System.Collections.Generic;

namespace ELVAZO.NetworkClient.Model
{
    public class LoginInformation
    {
        List<ConfigClient> configurations;
        ConfigClient lastUsedConfiguration;
        List<SessionInfo> activeSessions;

        public List<ConfigClient> Configurations { get { return configurations; } set { configurations = value; } }

        public ConfigClient LastUsedConfiguration { get { return lastUsedConfiguration; } set { lastUsedConfiguration = value; } }
        
        [System.Xml.Serialization.XmlIgnore]
        public List<SessionInfo> ActiveSessions { get { return activeSessions; } private set { activeSessions = value; } }
    

        public LoginInformation() {
            this.Configurations = new List<ConfigClient>();
            this.ActiveSessions = new List<SessionInfo>();
        }
    }
}
