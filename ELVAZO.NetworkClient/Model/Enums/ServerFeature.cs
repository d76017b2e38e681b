/*
 * Features the server reports at login; a session tests them with IsFeatureSupported.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    [System.Flags]
    public enum ServerFeature
    {
        None = 0,
        Httpd = 1,
        PresentationConfig = 2,
        MenufileRecentAndFavorites = 4,
    }
}
