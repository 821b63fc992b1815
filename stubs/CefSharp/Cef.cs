// Stand-in for the embedded Chromium browser library: Chromium is a renderer, which is not
// rebuilt here. This file holds the library's global start-up, settings and binding types with the
// members that the launcher calls; ChromiumWebBrowser.cs holds the browser control.
using System;
using System.Collections.Generic;
using System.IO;

namespace CefSharp
{
    /// <summary>
    /// Global start and end of the browser library.
    /// </summary>
    public static class Cef
    {
        /// <summary>
        /// Gets a value indicating whether Initialize succeeded and Shutdown has not run since.
        /// </summary>
        public static bool IsInitialized { get; private set; }

        public static string CefVersion => "stand-in";

        public static string CefSharpVersion => typeof(Cef).Assembly.GetName().Version.ToString();

        public static string ChromiumVersion => "none (no renderer)";

        /// <summary>
        /// Starts the library once per process: creates the cache folder and keeps the settings.
        /// Returns false when it is already started.
        /// </summary>
        public static bool Initialize(CefSettings settings)
        {
            if (IsInitialized)
                return false;
            if (!string.IsNullOrEmpty(settings.CachePath))
                Directory.CreateDirectory(settings.CachePath);
            Settings = settings;
            IsInitialized = true;
            return true;
        }

        /// <summary>
        /// Gets the settings given to Initialize.
        /// </summary>
        public static CefSettings Settings { get; private set; }

        public static void Shutdown()
        {
            IsInitialized = false;
        }

        /// <summary>
        /// High DPI is left to Windows Forms here.
        /// </summary>
        public static void EnableHighDPISupport()
        {
        }
    }

    /// <summary>
    /// Process-wide browser settings.
    /// </summary>
    public class CefSettings
    {
        public Dictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
        public string CachePath { get; set; }
        public string UserAgent { get; set; }
    }

    /// <summary>
    /// Settings of the library's inter-process binding.
    /// </summary>
    public static class CefSharpSettings
    {
        public static bool WcfEnabled { get; set; }
        public static TimeSpan WcfTimeout { get; set; } = TimeSpan.FromSeconds(10);
    }

    /// <summary>
    /// A browser feature state.
    /// </summary>
    public enum CefState
    {
        Default,
        Enabled,
        Disabled,
    }

    /// <summary>
    /// Settings of one browser.
    /// </summary>
    public class BrowserSettings
    {
        public CefState FileAccessFromFileUrls { get; set; }
        public CefState UniversalAccessFromFileUrls { get; set; }
    }

    /// <summary>
    /// How bound objects are converted.
    /// </summary>
    public class BindingOptions
    {
        public static BindingOptions DefaultBinder { get; } = new BindingOptions();
    }

    public class JavascriptBindingSettings
    {
        /// <summary>
        /// When true, bound objects are there for page script without an explicit bind call.
        /// </summary>
        public bool LegacyBindingEnabled { get; set; }
    }

    /// <summary>
    /// The objects bound to the page script by name. Page script calls their members in camelCase.
    /// </summary>
    public class JavascriptObjectRepository
    {
        private readonly Dictionary<string, object> _objects = new Dictionary<string, object>();

        public JavascriptBindingSettings Settings { get; } = new JavascriptBindingSettings();

        /// <summary>
        /// Gets the bound objects by name, as page script sees them.
        /// </summary>
        public IReadOnlyDictionary<string, object> Objects => _objects;

        /// <summary>
        /// Binds the object under the name; a name can be bound once.
        /// </summary>
        public void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null)
        {
            if (string.IsNullOrEmpty(name) || objectToBind == null)
                throw new ArgumentNullException();
            if (_objects.ContainsKey(name))
                throw new ArgumentException("Object already bound: " + name);
            _objects.Add(name, objectToBind);
        }
    }

    public enum CefErrorCode
    {
        None = 0,
        Failed = -2,
        FileNotFound = -6,
        ConnectionFailed = -104,
    }

    public class LoadErrorEventArgs : EventArgs
    {
        public LoadErrorEventArgs(string failedUrl, CefErrorCode errorCode, string errorText)
        {
            FailedUrl = failedUrl;
            ErrorCode = errorCode;
            ErrorText = errorText;
        }

        public string FailedUrl { get; }
        public CefErrorCode ErrorCode { get; }
        public string ErrorText { get; }
    }

    public class AddressChangedEventArgs : EventArgs
    {
        public AddressChangedEventArgs(IWebBrowser browser, string address)
        {
            Browser = browser;
            Address = address;
        }

        public IWebBrowser Browser { get; }
        public string Address { get; }
    }

    /// <summary>
    /// A browser control.
    /// </summary>
    public interface IWebBrowser
    {
        string Address { get; }
        void Load(string url);
    }

    /// <summary>
    /// The browser process behind a control (none here: handlers get null).
    /// </summary>
    public interface IBrowser
    {
    }

    /// <summary>
    /// A frame of a page (none here: handlers get null).
    /// </summary>
    public interface IFrame
    {
    }

    /// <summary>
    /// Decides on navigations. Returns true to cancel the navigation to url.
    /// </summary>
    public interface IRequestHandler
    {
        bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string url, bool userGesture);
    }

    /// <summary>
    /// Decides on popups. Returns true to cancel the popup window for targetUrl.
    /// </summary>
    public interface ILifeSpanHandler
    {
        bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl);
    }

    /// <summary>
    /// Decides on the context menu. Returns true to show no menu.
    /// </summary>
    public interface IContextMenuHandler
    {
        bool OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame);
    }

    /// <summary>
    /// Decides on drags into the page. OnDragEnter returns true to refuse the drag.
    /// </summary>
    public interface IDragHandler
    {
        bool OnDragEnter(IWebBrowser chromiumWebBrowser, IBrowser browser, IDragData dragData, Enums.DragOperationsMask mask);
        void OnDraggableRegionsChanged(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IList<DraggableRegion> regions);
    }

    /// <summary>
    /// What is dragged.
    /// </summary>
    public interface IDragData
    {
        bool IsFile { get; }
        string FileName { get; }
        IList<string> FileNames { get; }
    }

    /// <summary>
    /// A region of the page that drags the window.
    /// </summary>
    public struct DraggableRegion
    {
        public int X, Y, Width, Height;
        public bool Draggable;
    }
}

namespace CefSharp.Enums
{
    [Flags]
    public enum DragOperationsMask : uint
    {
        None = 0,
        Copy = 1,
        Link = 2,
        Generic = 4,
        Private = 8,
        Move = 16,
        Delete = 32,
        Every = uint.MaxValue,
    }
}
