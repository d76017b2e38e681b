/*
 * Carries the invalid character mask (one flag per byte value) sent by the server.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    public class InvalidCharSetEventArgs : NetworkClientEventArgs
    {
        public bool[] InvalidCharMask { get; set; }
        public InvalidCharSetEventArgs(SessionData sessionData)
            : base(sessionData)
        {
        }
    }
}
