/*
 * Four value kinds, with Alpha as the zero default.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum DataType
    {
        Alpha,
        Numeric,
        Date,
        Time,
    }
}
