using CefSharp;

namespace FlaxClient.Browser
{
    /// <summary>
    /// Shows no context menu on the launcher's pages.
    /// </summary>
    internal sealed class MenuHandler : IContextMenuHandler
    {
        /// <inheritdoc />
        public bool OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame)
        {
            return true;
        }
    }
}
