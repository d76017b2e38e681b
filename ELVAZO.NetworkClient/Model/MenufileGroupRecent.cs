/*
 * Menu group whose description starts as "Zuletzt benutzte Programme"; the setter can still change
 * it later.
 */
namespace ELVAZO.NetworkClient.Model { 
    public class MenufileGroupRecent : MenufileGroup
    {
        public MenufileGroupRecent() {
            this.Beschreibung = "Zuletzt benutzte Programme";
        }
    }
}
