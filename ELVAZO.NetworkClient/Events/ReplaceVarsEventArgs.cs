/*
 * A string whose variables are replaced in the context of the current screen and record.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    public class ReplaceVarsEventArgs : NetworkClientEventArgs
    {
        public string SourceString { get; set; }
        public string TargetString { get; set; }
        public ScreenStructure CurrentScreen { get; set; }
        public ScreenRecord CurrentRecord { get; set; }
        public ReplaceVarsEventArgs(SessionData sessionData)
            : base(sessionData)
        {
        }
    }
}
