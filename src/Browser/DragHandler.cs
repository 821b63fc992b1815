using System.Collections.Generic;
using CefSharp;

namespace FlaxClient.Browser
{
    /// <summary>
    /// Refuses every drag into the launcher's pages.
    /// </summary>
    internal sealed class DragHandler : IDragHandler
    {
        /// <inheritdoc />
        public bool OnDragEnter(IWebBrowser chromiumWebBrowser, IBrowser browser, IDragData dragData, CefSharp.Enums.DragOperationsMask mask)
        {
            // Returning true cancels the drag in CEF, so nothing dropped onto a page reaches it.
            return true;
        }

        /// <inheritdoc />
        public void OnDraggableRegionsChanged(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IList<DraggableRegion> regions)
        {
        }
    }
}
