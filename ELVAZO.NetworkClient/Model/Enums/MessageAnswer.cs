/*
 * The button the user chose for a message.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum MessageAnswer
    {
        Ok,
        Yes,
        No,
    }
}
