/*
 * Menu group whose description starts as "Favoriten"; the public setter can overwrite it later.
 */
namespace ELVAZO.NetworkClient.Model { 
    public class MenufileGroupFavoriten : MenufileGroup
    {
        public MenufileGroupFavoriten() {
            this.Beschreibung = "Favoriten";
        }
    }
}
