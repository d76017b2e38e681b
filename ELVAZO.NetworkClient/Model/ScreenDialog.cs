/*
 * Abstract base for dialogs a screen asks for; it carries only the Title shared by every dialog
 * kind.
 */
namespace ELVAZO.NetworkClient.Model
{
    public abstract class ScreenDialog
    {
        string title;

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
            }
        }
    }
}
