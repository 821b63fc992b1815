/*
 * Login page whose browser loads the frontend login URL only when OpenLogin is called. If that URL
 * fails to load, the error is logged and the main window's login view is hidden.
 */
using CefSharp;
using System.Windows.Forms;
using FlaxClient.Utilities;
using Control = System.Windows.Forms.Control;

namespace FlaxClient.UI
{
    /// <summary>
    /// Login page with embedded web page. Cannot be closed.
    /// </summary>
    /// <seealso cref="System.Windows.Forms.UserControl" />
    internal sealed class LoginPage : BrowserPage
    {
        private readonly string _url;

        public LoginPage(MainWindow mainWindow) : base(mainWindow)
        {
            _url = Constants.FrontendUrl + "/launcher/login";
            _browser.LoadError += OnBrowserLoadError;

            Text = "Login";
        }

        public void OpenLogin()
        {
            OpenPage(_url);
        }

        private void OnBrowserLoadError(object sender, LoadErrorEventArgs e)
        {
            // Failures of other URLs, such as pages navigated to after login, are ignored.
            if (e.FailedUrl != _url)
                return;
            Logger.Instance.Write($"Login page error: {e.ErrorCode}: {e.ErrorText}");
            Tools.InvokeOnUiThreadIfRequired(Client.Instance.MainWindow, Client.Instance.MainWindow.HideLogin);
        }
    }
}
