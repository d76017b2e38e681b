/*
 * Server contract whose session calls each take and return SessionData, starting from login data.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient
{
    public interface ITerminalServer
    {
        void Init();
        SessionData StartSession(SessionData LoginData);
        SessionData GotAnswer(SessionData SessionData);
    }
}
