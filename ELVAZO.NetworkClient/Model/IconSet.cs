/*
 * The icon of a program or menu entry, read from an .ico stream.
 */
using System.Drawing;
using System.IO;

namespace ELVAZO.NetworkClient.Model
{
    public class IconSet
    {
        public Icon Icon { get; private set; }

        public IconSet(Stream stream)
        {
            this.Icon = new Icon(stream);
        }
    }
}
