/*
 * The server asks for a shell link to the given file.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    public class CreateShellLinkEventArgs : NetworkClientEventArgs
    {
        public string FileName { get; set; }
        public CreateShellLinkEventArgs(SessionData sessionData)
            : base(sessionData)
        {
        }
    }
}
