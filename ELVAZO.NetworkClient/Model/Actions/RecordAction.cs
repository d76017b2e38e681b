/*
 * An action on a record of a container, queued until the data of the page has arrived.
 */
namespace ELVAZO.NetworkClient.Model.Actions
{
    public class RecordAction : ScreenAction
    {
    }
}
