/*
 * Group node of the menu tree. It adds nothing, and the base constructor creates its child list.
 */
namespace ELVAZO.NetworkClient.Model { 
    public class MenufileGroup : MenufileEntry
    {
        public MenufileGroup() {
            
        }
    }
}
