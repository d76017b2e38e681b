/*
 * The menu tree element of the menu screen.
 */
namespace ELVAZO.NetworkClient.Model
{
    public class ScreenMenuTree : ScreenElement
    {
        public Menufile Menufile { get; set; }
    }
}
