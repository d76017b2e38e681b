/*
 * A single call, WaitForAnswer, that takes and returns SessionData.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient
{
    public interface ITerminalServerAPI
    {
        SessionData WaitForAnswer(SessionData SessionData);
    }
}
