/*
 * Whether a field takes input or only shows its data.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum FieldDisplayMode
    {
        Edit,
        View,
    }
}
