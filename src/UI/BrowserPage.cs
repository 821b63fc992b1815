/*
 * Base for tabs that host a ChromiumWebBrowser filling the control. The constructor installs the
 * browser handlers and exposes the main window's Proxy to page script as 'launcher'. Subclasses
 * register more objects and then call OpenPage. OnClose disposes the browser before the base close
 * runs.
 */
using System;
using System.Windows.Forms;
using FlaxClient.Browser;
using System.IO;
using CefSharp;
using CefSharp.WinForms;
using FlaxClient.Utilities;

namespace FlaxClient.UI
{
    internal abstract class BrowserPage : Page
    {
        protected bool _wasSeen;
        protected ChromiumWebBrowser _browser;

        protected BrowserPage(MainWindow mainWindow)
        {
            _browser = new ChromiumWebBrowser(string.Empty)
            {
                BrowserSettings = Tools.CreateBrowserSettings(),
                RequestHandler = new FlaxClient.Browser.RequestHandler(),
                LifeSpanHandler = new LifeSpanHandler(),
                MenuHandler = new MenuHandler(),
                DragHandler = new DragHandler(),
                Dock = DockStyle.Fill,
            };
            // Legacy binding makes registered objects visible to page script without a bind call;
            // subclasses register theirs before OpenPage.
            _browser.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;
            RegisterJsObject("launcher", mainWindow.Proxy);
            Controls.Add(_browser);
        }

        public void OpenPage(string url)
        {
            _browser.Load(new UriBuilder { Path = url }.Path);
        }

        protected void RegisterJsObject(string name, object obj)
        {
            _browser.JavascriptObjectRepository.Register(name, obj);
        }

        protected void ReloadPage()
        {
            if (!_browser.IsBrowserInitialized)
                return;

            // Subclasses hook this to manager events that may fire off the UI thread; there it is
            // queued with BeginInvoke and returns at once.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => _browser.Reload()));
                return;
            }

            _browser.Reload();
        }

        /// <summary>
        /// Left empty so no background is painted under the browser.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);

            // Refreshes the browser only the first time the page gets a parent.
            if (Parent != null && !_wasSeen)
            {
                _wasSeen = true;
                _browser.Refresh();
            }
        }

        public override void OnClose()
        {
            _browser.Dispose();

            base.OnClose();
        }

        public static string GetLocalPageUrl(string filename)
        {
            // Built from the process working directory, so the html folder must sit there.
            return $"file://{Environment.CurrentDirectory}/html/{filename}";
        }
    }
}
