/*
 * The user confirmed the screen or the login.
 */
namespace ELVAZO.NetworkClient.Model.Actions
{
    public class EnterAction : ScreenAction
    {
    }
}
