/*
 * Asks the server for a binary file, such as an image that is not in the cache.
 */
namespace ELVAZO.NetworkClient.Model.Actions
{
    public class LoadBinaryFileAction : ScreenAction
    {
        public string FileName { get; set; }
    }
}
