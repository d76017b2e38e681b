/*
 * Look of the client; only Default is supported.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum VisualStyle
    {
        Default,
    }
}
