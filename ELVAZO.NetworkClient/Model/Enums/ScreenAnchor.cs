/*
 * Window edge a position is anchored to.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum ScreenAnchor
    {
        None,
        Right,
        Bottom,
    }
}
