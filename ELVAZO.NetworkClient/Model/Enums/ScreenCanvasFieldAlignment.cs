/*
 * Alignment of a canvas field.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum ScreenCanvasFieldAlignment
    {
        Left,
        Center,
        Right,
    }
}
