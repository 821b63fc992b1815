using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Linq;

namespace FlaxClient.Tests
{
    /// <summary>
    /// The launcher exe started as a user starts it, in its own process with its own home folder, against
    /// the stand-in server.
    /// </summary>
    public sealed class LauncherProcess : IDisposable
    {
        public Process Process { get; }
        public string Home { get; }
        public string CacheFolder => Path.Combine(Home, ".config", "Flax");

        public LauncherProcess(StubServer server, string home, string args = "", string exe = null)
        {
            Home = home;
            var info = new ProcessStartInfo("mono", $"\"{exe ?? Path.Combine(StubServer.Bin, "FlaxClient.exe")}\" {args}") { UseShellExecute = false };
            info.EnvironmentVariables["HOME"] = home;
            server.SetEnvironment((name, value) => info.EnvironmentVariables[name] = value);
            Process = Process.Start(info);
        }

        /// <summary>
        /// Writes the engine registry that the launcher reads at start: the default index and the engine folders.
        /// </summary>
        public static void WriteVersions(string home, int current, params string[] engines)
        {
            var cache = Path.Combine(home, ".config", "Flax");
            Directory.CreateDirectory(cache);
            File.WriteAllLines(Path.Combine(cache, "Versions.txt"), new[] { current.ToString() }.Concat(engines));
        }

        public bool WaitForExit(int seconds = 30) => Process.WaitForExit(seconds * 1000);

        /// <summary>
        /// Lists the visible windows with the title, as the X server has them.
        /// </summary>
        public static long[] FindWindows(string title)
        {
            var xdotool = Process.Start(new ProcessStartInfo("xdotool", $"search --onlyvisible --name \"^{title}$\"") { UseShellExecute = false, RedirectStandardOutput = true });
            var output = xdotool.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            xdotool.WaitForExit();
            return output.Select(long.Parse).ToArray();
        }

        /// <summary>
        /// Waits for a window with the title that is not one of the known ones.
        /// </summary>
        public static long WaitForNewWindow(string title, long[] known)
        {
            long window = 0;
            Wait.Until(() => (window = FindWindows(title).Except(known).FirstOrDefault()) != 0, "the window " + title);
            return window;
        }

        /// <summary>
        /// Gets the window's place on the screen.
        /// </summary>
        public static System.Drawing.Point Geometry(long window)
        {
            var xdotool = Process.Start(new ProcessStartInfo("xdotool", $"getwindowgeometry --shell {window}") { UseShellExecute = false, RedirectStandardOutput = true });
            var values = xdotool.StandardOutput.ReadToEnd().Split('\n').Where(x => x.Contains('=')).ToDictionary(x => x.Split('=')[0], x => int.Parse(x.Split('=')[1]));
            xdotool.WaitForExit();
            return new System.Drawing.Point(values["X"], values["Y"]);
        }

        /// <summary>
        /// Moves the pointer to the screen point and clicks.
        /// </summary>
        public static void Click(int x, int y)
        {
            Process.Start(new ProcessStartInfo("xdotool", $"mousemove {x} {y} click 1") { UseShellExecute = false }).WaitForExit();
        }

        /// <summary>
        /// Asks the window to close, as the window manager's close button does (WM_DELETE_WINDOW).
        /// </summary>
        public static void Close(long window)
        {
            var display = XOpenDisplay(null);
            try
            {
                var message = new XClientMessageEvent
                {
                    type = 33, // ClientMessage
                    window = (IntPtr)window,
                    message_type = XInternAtom(display, "WM_PROTOCOLS", false),
                    format = 32,
                    l0 = XInternAtom(display, "WM_DELETE_WINDOW", false),
                };
                XSendEvent(display, (IntPtr)window, false, IntPtr.Zero, ref message);
                XFlush(display);
            }
            finally
            {
                XCloseDisplay(display);
            }
        }

        public void Dispose()
        {
            try
            {
                if (!Process.HasExited)
                    Process.Kill();
            }
            catch (InvalidOperationException)
            {
            }
        }

        [StructLayout(LayoutKind.Sequential, Size = 192)]
        private struct XClientMessageEvent
        {
            public int type;
            public IntPtr serial;
            public int send_event;
            public IntPtr display;
            public IntPtr window;
            public IntPtr message_type;
            public int format;
            public IntPtr l0, l1, l2, l3, l4;
        }

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(string name);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);

        [DllImport("libX11.so.6")]
        private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref XClientMessageEvent message);

        [DllImport("libX11.so.6")]
        private static extern int XFlush(IntPtr display);

        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display);
    }
}
