/*
 * The menu screen; IsRegistered tells that the session was registered and the menu tree loaded.
 */
namespace ELVAZO.NetworkClient.Model
{
    public class ScreenStructureMenu : ScreenStructure
    {
        public bool IsRegistered { get; set; }
    }
}
