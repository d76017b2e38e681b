/*
 * Event data that passes session data to its base class and carries a settable ScreenAction and a
 * flag for retrieving additional data.
 */
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Actions;

namespace ELVAZO.NetworkClient.Events
{
    public class RequestScreenEventArgs : NetworkClientEventArgs
    {
        public ScreenAction Action { get; set; }
        public bool CanRetrieveAdditionalData { get; set; }

        public RequestScreenEventArgs(SessionData sessionData)
            : base(sessionData)
        {
        }
    }
}
