/*
 * Stores one saved server connection: address, library, port, SSL flag, last user id and last-use
 * time, plus presentation settings and a display name. When no name is set, the name is built from
 * the library and the server address, and ToString returns that name.
 */
using System;


namespace ELVAZO.NetworkClient.Model
{
    public class ConfigClient
    {
        string serverAddress;

        string library;

        int port;

        bool useSsl;

        string lastUserId;

        /// <summary>
        /// Nullable, so a configuration can exist without a last-use time; it starts as null.
        /// </summary>
        Nullable<DateTime> lastUsedDate;

        ConfigPresentation presentationConfig;

        public string ServerAddress
        {
            get
            {
                return serverAddress;
            }
            set
            {
                serverAddress = value;
            }
        }


        public string Library
        {
            get
            {
                return library;
            }
            set
            {
                library = value;
            }
        }


        public int Port
        {
            get
            {
                return port;
            }
            set
            {
                port = value;
            }
        }


        public bool UseSsl
        {
            get
            {
                return useSsl;
            }
            set
            {
                useSsl = value;
            }
        }


        public string LastUserId
        {
            get
            {
                return lastUserId;
            }
            set
            {
                lastUserId = value;
            }
        }


        public Nullable<DateTime> LastUsedDate
        {
            get
            {
                return lastUsedDate;
            }
            set
            {
                lastUsedDate = value;
            }
        }


        public ConfigPresentation PresentationConfig
        {
            get
            {
                return presentationConfig;
            }
            set
            {
                presentationConfig = value;
            }
        }
        /// <summary>
        /// Holds only an explicitly chosen name. Null or empty makes Name fall back to the built
        /// form.
        /// </summary>
        private string name = null;

        public string Name
        {
            get
            {
                // Library "LIB" and ServerAddress "host" give "LIB@host". With both null the
                // result is just "@". Setting Name to an empty string brings this fallback back.
                if (string.IsNullOrEmpty(this.name))
                    return this.Library + "@" + this.ServerAddress;
                return name;
            }
            set { this.name = value; }
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
