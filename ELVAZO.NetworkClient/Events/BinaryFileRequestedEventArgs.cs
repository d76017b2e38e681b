/*
 * The server asks for a local file; the handler sets BinaryStream. Convert asks for the converted image list instead.
 */
using System.IO;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    public class BinaryFileRequestedEventArgs : NetworkClientEventArgs
    {
        public string FileName { get; set; }
        public bool Convert { get; set; }
        public Stream BinaryStream { get; set; }
        public BinaryFileRequestedEventArgs(SessionData sessionData)
            : base(sessionData)
        {
        }
    }
}
