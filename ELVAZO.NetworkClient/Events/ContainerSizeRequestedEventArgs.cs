/*
 * The server asks for the number of container rows; the handler sets ContainerSize.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    public class ContainerSizeRequestedEventArgs : NetworkClientEventArgs
    {
        public int ContainerSize { get; set; }
        public ContainerSizeRequestedEventArgs(SessionData sessionData)
            : base(sessionData)
        {
        }
    }
}
