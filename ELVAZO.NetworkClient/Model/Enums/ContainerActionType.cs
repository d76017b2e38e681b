/*
 * Two container actions: Previous has value 0 and Next has value 1.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum ContainerActionType
    {
        Previous,
        Next,
    }
}
