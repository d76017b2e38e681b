/*
 * A binary file received from the server.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    public class BinaryFileLoadedEventArgs : NetworkClientEventArgs
    {
        public string FileName { get; set; }
        public byte[] Data { get; set; }
        /// <summary>
        /// The session is stored by the base in SessionData; FileName and Data are set after
        /// construction.
        /// </summary>
        public BinaryFileLoadedEventArgs(SessionData sessionData)
            : base(sessionData)
        {
        }
    }
}
