/*
 * Host contract for sessions: creating one returns an IntPtr handle, and updating and destroying
 * take the same session data.
 */
using System;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient
{
    public interface IBrowserHost
    {
        IntPtr CreateSession(SessionData sessionData);
        void UpdateSession(SessionData sessionData);
        void DestroySession(SessionData sessionData);
    }
}
