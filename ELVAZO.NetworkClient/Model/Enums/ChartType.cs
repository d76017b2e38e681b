/*
 * Chart kinds, with None as the zero default value.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum ChartType
    {
        None,
        Pie,
        Bars,
    }
}
