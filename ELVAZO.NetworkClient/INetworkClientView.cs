/*
 * View contract bracketed by Init and Uninit. Requests for login, screens and dialogs each return
 * a ScreenAction, and BuildScreenAndCalcContainerSize returns an int.
 */
using ELVAZO.NetworkClient.Events;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Actions;

namespace ELVAZO.NetworkClient
{
    public interface INetworkClientView
    {
        void Init(SessionData sessionData);

        void Uninit();

        ScreenAction RequestLoginData(LoginInformation loginInformation, SessionData sessionData);

        int BuildScreenAndCalcContainerSize(SessionData sessionData);

        ScreenAction RequestScreen(SessionData sessionData);

        ScreenAction ShowDialog(SessionData sessionData, ScreenDialog screenDialog);

        void ShowStatus(SessionData sessionData);

        void DisplayError(SessionData sessionData, string message);
    }
}
