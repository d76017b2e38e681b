/*
 * The user chose a file in a dialog, with the index of the chosen filter.
 */
namespace ELVAZO.NetworkClient.Model.Actions
{
    public class DialogAction : ScreenAction
    {
        public string File { get; set; }
        public int FilterIndex { get; set; }
    }
}
