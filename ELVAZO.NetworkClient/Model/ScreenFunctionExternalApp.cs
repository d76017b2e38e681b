/*
 * A function that starts an external application, defined by an 'E' policy line.
 */
namespace ELVAZO.NetworkClient.Model
{
    public class ScreenFunctionExternalApp : ScreenFunction
    {
        public string CommandLine { get; set; }
    }
}
