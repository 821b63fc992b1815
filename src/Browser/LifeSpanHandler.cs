using System.Diagnostics;
using CefSharp;

namespace FlaxClient.Browser
{
    /// <summary>
    /// Opens a page's popup in the system browser instead of a new launcher window.
    /// </summary>
    internal sealed class LifeSpanHandler : ILifeSpanHandler
    {
        /// <inheritdoc />
        public bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl)
        {
            Process.Start(targetUrl);
            return true;
        }
    }
}
