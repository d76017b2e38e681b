/*
 * A finished list download together with the parameters of its target file.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    public class FileDownloadCompletedEventArgs : NetworkClientEventArgs
    {
        public FileDownloadParameter FileDownloadParameter { get; set; }
        public FileDownloadCompletedEventArgs(SessionData sessionData)
            : base(sessionData)
        {
        }
    }
}
