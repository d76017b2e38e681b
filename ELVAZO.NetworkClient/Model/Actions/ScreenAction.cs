/*
 * What the view answers to a request: the base of all actions.
 */
namespace ELVAZO.NetworkClient.Model.Actions
{
    public abstract class ScreenAction
    {
    }
}
