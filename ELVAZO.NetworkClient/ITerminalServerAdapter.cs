/*
 * Adapter that is handed an ITerminalServer to run, and can be stopped.
 */
namespace ELVAZO.NetworkClient
{
    public interface ITerminalServerAdapter
    {
        void Run(ITerminalServer TerminalServer);
        void Stop();
    }
}
