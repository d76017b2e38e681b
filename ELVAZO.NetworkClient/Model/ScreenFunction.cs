/*
 * Describes one function key or popup entry of a screen: label text, a shortcut with optional
 * Shift, an icon number, and flags for always-visible and popup display, all as plain settable
 * values.
 */
namespace ELVAZO.NetworkClient.Model
{
    public class ScreenFunction : ScreenElement
    {
        string name;

        string text;

        string shortcut;

        bool shift;

        short icon;

        bool displayAlways;

        bool isPopup;

        public override string Name { get { return name; } set { name = value; } }

        public string Text { get { return text; } set { text = value; } }

        public string Shortcut { get { return shortcut; } set { shortcut = value; } }

        public bool Shift { get { return shift; } set { shift = value; } }

        public short Icon { get { return icon; } set { icon = value; } }

        public bool DisplayAlways { get { return displayAlways; } set { displayAlways = value; } }

        public bool IsPopup { get { return isPopup; } set { isPopup = value; } }



        public override string ToString()
        {
            // The name prefix appears only when Name is set, and the kind tag is always appended.
            // Name "F3", Text "Exit" and IsPopup false give "F3: Exit[Function]"; a null Text adds
            // nothing to the result.
            return (string.IsNullOrEmpty(this.Name) ? "" : this.Name + ": ") + this.Text +
            (this.IsPopup ? "[Popup]" : "[Function]");
        }
    }
}
