/*
 * Receives calls from the launcher's web content and forwards login, logout and offline events to
 * the user manager and main window through Tools.InvokeOnUiThreadIfRequired.
 */
using FlaxClient.Engine;
using FlaxClient.Utilities;

namespace FlaxClient.UI
{
    /// <summary>
    /// Forwards login, logout, offline and engine info notifications to the launcher.
    /// </summary>
    public sealed class LauncherProxy
    {
        public void OnLogin()
        {
            Tools.InvokeOnUiThreadIfRequired(Client.Instance.MainWindow, UserManager.Instance.OnLogin);
        }

        public void OnLogout()
        {
            Tools.InvokeOnUiThreadIfRequired(Client.Instance.MainWindow, UserManager.Instance.OnLogout);
        }

        public void OnGetEngineInfo(object response)
        {
            // Runs on the calling thread. A response that is not a string arrives as null.
            UpdateManager.Instance.GatherUserEngineInfo(response as string);
        }

        public void OnOffline()
        {
            Tools.InvokeOnUiThreadIfRequired(Client.Instance.MainWindow, Client.Instance.MainWindow.HideLogin);
        }
    }
}
