/*
 * How the menu window is shown.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum MenuDisplayMode
    {
        Normal,
    }
}
