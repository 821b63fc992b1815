// Stand-in for the embedded Chromium browser control: Chromium is a renderer, which is not
// rebuilt here. It keeps the address it is given, checks that the page can be had (a local file
// that exists, an http(s) address that answers) and raises LoadError when not, keeps the objects
// bound for page script, and draws its address so a screenshot shows which page is open. It runs
// no page script.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using CefSharp.Enums;

namespace CefSharp.WinForms
{
    /// <summary>
    /// A browser control.
    /// </summary>
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly List<string> _scripts = new List<string>();

        public ChromiumWebBrowser(string address)
        {
            AllowDrop = true;
            BackColor = Color.FromArgb(28, 28, 28);
            ForeColor = Color.Gainsboro;
            JavascriptObjectRepository = new JavascriptObjectRepository();
            Load(address);
        }

        public BrowserSettings BrowserSettings { get; set; }
        public IRequestHandler RequestHandler { get; set; }
        public ILifeSpanHandler LifeSpanHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public IDragHandler DragHandler { get; set; }
        public JavascriptObjectRepository JavascriptObjectRepository { get; }

        /// <summary>
        /// Gets the address of the open page.
        /// </summary>
        public string Address { get; private set; }

        /// <summary>
        /// Gets the scripts run on the page, in order (kept, not run).
        /// </summary>
        public IReadOnlyList<string> ExecutedScripts => _scripts;

        /// <summary>
        /// True once the control has its window.
        /// </summary>
        public bool IsBrowserInitialized => IsHandleCreated;

        public event EventHandler<AddressChangedEventArgs> AddressChanged;
        public event EventHandler<LoadErrorEventArgs> LoadError;

        /// <summary>
        /// Opens the address unless the request handler cancels it. An empty address opens a
        /// blank page.
        /// </summary>
        public void Load(string url)
        {
            url = url ?? string.Empty;
            if (url.Length != 0 && RequestHandler != null && RequestHandler.OnBeforeBrowse(this, null, null, url, false))
                return;
            Address = url;
            AddressChanged?.Invoke(this, new AddressChangedEventArgs(this, url));
            Invalidate();
            if (url.Length == 0)
                return;

            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                LoadError?.Invoke(this, new LoadErrorEventArgs(url, CefErrorCode.Failed, "Invalid address"));
            }
            else if (uri.IsFile)
            {
                if (!File.Exists(uri.LocalPath))
                    LoadError?.Invoke(this, new LoadErrorEventArgs(url, CefErrorCode.FileNotFound, "File not found: " + uri.LocalPath));
            }
            else
            {
                // Pages are fetched off the UI thread and errors come from there, as a browser
                // process does.
                Task.Run(async () =>
                {
                    string error = null;
                    try
                    {
                        using (var response = await _http.GetAsync(uri))
                        {
                            if (!response.IsSuccessStatusCode)
                                error = "HTTP " + (int)response.StatusCode;
                        }
                    }
                    catch (Exception ex)
                    {
                        error = ex.GetBaseException().Message;
                    }
                    if (error != null)
                        LoadError?.Invoke(this, new LoadErrorEventArgs(url, CefErrorCode.ConnectionFailed, error));
                });
            }
        }

        /// <summary>
        /// Opens the current address again.
        /// </summary>
        public void Reload()
        {
            Load(Address);
        }

        /// <summary>
        /// Calls a function of the page script with the arguments (kept in ExecutedScripts).
        /// </summary>
        public void ExecuteScriptAsync(string methodName, params object[] args)
        {
            var list = string.Join(", ", args.Select(x => x is string s ? "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"" : Convert.ToString(x, System.Globalization.CultureInfo.InvariantCulture)));
            lock (_scripts)
                _scripts.Add(methodName + "(" + list + ");");
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Address, Font, ClientRectangle, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Right && (MenuHandler == null || !MenuHandler.OnBeforeContextMenu(this, null, null)))
            {
                var menu = new ContextMenu();
                menu.MenuItems.Add("Reload", (s, a) => Reload());
                menu.Show(this, e.Location);
            }
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            var files = e.Data.GetData(DataFormats.FileDrop) as string[];
            bool refused = files == null || files.Length == 0;
            if (!refused && DragHandler != null)
                refused = DragHandler.OnDragEnter(this, null, new DragData(files), DragOperationsMask.Copy);
            e.Effect = refused ? DragDropEffects.None : DragDropEffects.Copy;
        }

        /// <summary>
        /// A dropped file is opened as the page, as a browser does.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            var files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files != null && files.Length != 0)
                Load(new Uri(files[0]).AbsoluteUri);
        }

        /// <summary>
        /// Files dragged from the desktop.
        /// </summary>
        public class DragData : IDragData
        {
            public DragData(IList<string> files)
            {
                FileNames = files;
            }

            public bool IsFile => FileNames.Count != 0;
            public string FileName => FileNames.FirstOrDefault();
            public IList<string> FileNames { get; }
        }
    }
}
