/*
 * The user answered a message.
 */
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model.Actions
{
    public class MessageAction : ScreenAction
    {
        public MessageAnswer Answer { get; set; }
    }
}
