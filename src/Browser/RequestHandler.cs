using System;
using System.Diagnostics;
using CefSharp;

namespace FlaxClient.Browser
{
    /// <summary>
    /// Opens links that the user clicks to other sites in the system browser instead of the launcher.
    /// </summary>
    internal sealed class RequestHandler : IRequestHandler
    {
        /// <inheritdoc />
        public bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string url, bool userGesture)
        {
            if (!userGesture || !Uri.TryCreate(url, UriKind.Absolute, out var target) || target.IsFile)
                return false;
            if (Uri.TryCreate(chromiumWebBrowser.Address, UriKind.Absolute, out var current) && !current.IsFile && current.Host == target.Host)
                return false;
            Process.Start(url);
            return true;
        }
    }
}
