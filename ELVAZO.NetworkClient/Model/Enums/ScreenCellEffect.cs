/*
 * Display effect of a grid cell.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum ScreenCellEffect
    {
        None,
    }
}
