/*
 * Kind of a message shown to the user.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum MessageType
    {
        Info,
        Prompt,
        Warning,
    }
}
