/*
 * An image of a screen: a file on the server (IfsImage, with its size in bytes) or a local file.
 */
using System.Drawing;

namespace ELVAZO.NetworkClient.Model
{
    public class ScreenImage : ScreenElement
    {
        public int Size { get; set; }
        public bool IfsImage { get; set; }
        public AsyncResource<Image> Image { get; private set; }

        public ScreenImage()
        {
            this.Image = new AsyncResource<Image>();
        }
    }
}
