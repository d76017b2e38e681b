/*
 * Buttons offered with a message.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum MessageButtons
    {
        Ok,
        YesNo,
    }
}
