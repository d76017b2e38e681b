/*
 * Alignment of a display column.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum ScreenColumnAlignment
    {
        Left,
        Center,
        Right,
    }
}
