/*
 * Load states for an asynchronous resource, with None as the default.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum AsyncResourceStatus
    {
        None,
        Scheduled,
        Loading,
        Success,
        Error,
        New = None,
        LoadedFromServer = Success,
        Failed = Error,
        LoadingFailed = Error
    }
}
