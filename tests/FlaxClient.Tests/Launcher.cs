using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FlaxClient.UI;
using Xunit;

namespace FlaxClient.Tests
{
    /// <summary>
    /// The stand-in server on a free port, serving its own copy of the stand-in's data folder.
    /// </summary>
    public sealed class StubServer : IDisposable
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string BackendExe = Path.GetFullPath(Path.Combine(Bin, "../../../../../stubs/Backend/bin/Debug/net48/Backend.exe"));

        private readonly int _port;
        private Process _process;

        public string Url { get; }
        public string Data { get; }

        public StubServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + _port;
            Data = Temp.Folder("data");
            Temp.CopyFolder(Path.Combine(Path.GetDirectoryName(BackendExe), "data"), Data);
            Start();
        }

        /// <summary>
        /// Starts the server's process (again, after Dispose stopped it) and waits for it to answer.
        /// </summary>
        public void Start()
        {
            _process = Process.Start(new ProcessStartInfo("mono", $"\"{BackendExe}\" {_port} \"{Data}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            _process.OutputDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            Wait.Until(() =>
            {
                try
                {
                    using (var client = new WebClient())
                        return client.DownloadString(Url + "/launcher/engine").Length != 0;
                }
                catch (WebException)
                {
                    return false;
                }
            }, "the stand-in server to answer");
        }

        /// <summary>
        /// The variables that point the launcher at this server.
        /// </summary>
        public void SetEnvironment(Action<string, string> set)
        {
            set("FLAX_BACKEND_URL", Url);
            set("FLAX_FRONTEND_URL", Url + "/store");
            set("FLAX_GITHUB_API_URL", Url);
            set("FLAX_SAMPLES_URL", Url + "/files/samples.zip");
        }

        public void Dispose()
        {
            try
            {
                _process.Kill();
                _process.WaitForExit();
            }
            catch (InvalidOperationException)
            {
            }
        }
    }

    /// <summary>
    /// The launcher started in this process as its exe starts it (Program.Main on its own UI thread),
    /// against the stand-in server. Tests act on it as the pages' scripts and the user do.
    /// </summary>
    public sealed class LauncherFixture : IDisposable
    {
        private readonly Thread _thread;

        public StubServer Server { get; } = new StubServer();

        public LauncherFixture()
        {
            Server.SetEnvironment(Environment.SetEnvironmentVariable);
            _thread = new Thread(() => typeof(Client).Assembly.EntryPoint.Invoke(null, null)) { IsBackground = true, Name = "Launcher UI" };
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
            Wait.Until(() => Window != null && Window.IsHandleCreated && Window.Visible, "the main window");
            Wait.Until(() => Engine.UpdateManager.Instance.Versions.Length >= 4, "the engine versions from the server");
        }

        internal MainWindow Window => Client.Instance.MainWindow;

        public void UI(Action action) => Window.Invoke(action);

        public T UI<T>(Func<T> func) => (T)Window.Invoke(func);

        /// <summary>
        /// Gets the object that the page binds for its script under the name.
        /// </summary>
        public static T Bound<T>(Control page, string name) => (T)Browser(page).JavascriptObjectRepository.Objects[name];

        public static CefSharp.WinForms.ChromiumWebBrowser Browser(Control owner)
        {
            var field = owner.GetType().GetField("_browser", BindingFlags.NonPublic | BindingFlags.Instance) ?? typeof(BrowserPage).GetField("_browser", BindingFlags.NonPublic | BindingFlags.Instance);
            return (CefSharp.WinForms.ChromiumWebBrowser)field.GetValue(owner);
        }

        /// <summary>
        /// Runs the action on the UI thread while a timer answers the modal windows that it opens, each
        /// answer in turn: an answer gets every open window and returns true once it has handled one.
        /// Returns the text of each window answered.
        /// </summary>
        public string[] WithDialogs(Action action, params Func<Form, bool>[] answers)
        {
            return UI(() =>
            {
                var seen = new System.Collections.Generic.List<string>();
                int next = 0;
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                var time = Stopwatch.StartNew();
                timer.Tick += (s, e) =>
                {
                    if (time.Elapsed.TotalSeconds > 60)
                    {
                        // A window that no answer fits: close it so the test fails instead of hanging
                        foreach (var form in Application.OpenForms.Cast<Form>().Where(x => x != Window).ToArray())
                            form.Close();
                    }
                    foreach (var form in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        if (next < answers.Length && form != Window && form.Visible && answers[next](form))
                        {
                            seen.Add(Dialogs.Text(form));
                            next++;
                            break;
                        }
                    }
                };
                timer.Start();
                try
                {
                    action();
                }
                finally
                {
                    timer.Stop();
                    timer.Dispose();
                }
                return seen.ToArray();
            });
        }

        public void Dispose()
        {
            if (Window != null && !Window.IsDisposed)
                UI(() => Window.Close());
            _thread.Join(10000);
            Server.Dispose();
        }
    }

    [CollectionDefinition("Launcher")]
    public class LauncherCollection : ICollectionFixture<LauncherFixture>
    {
    }

    /// <summary>
    /// Answers for the modal windows: message boxes and the file and folder dialogs.
    /// </summary>
    public static class Dialogs
    {
        /// <summary>
        /// The window's title and, for a message box, its message.
        /// </summary>
        public static string Text(Form form)
        {
            var message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form);
            return form.Text + ": " + message;
        }

        /// <summary>
        /// Clicks the window's button with the text (a message box's or a dialog's).
        /// </summary>
        public static Func<Form, bool> Click(string button)
        {
            return form =>
            {
                var control = All(form).OfType<Button>().FirstOrDefault(x => x.Text.Replace("&", "") == button);
                if (control == null)
                    return false;
                control.PerformClick();
                return true;
            };
        }

        /// <summary>
        /// Types the path into a file dialog and opens it.
        /// </summary>
        public static Func<Form, bool> OpenFile(string path)
        {
            return form =>
            {
                var name = All(form).OfType<ComboBox>().FirstOrDefault(x => x.GetType() == typeof(ComboBox) && x.DropDownStyle != ComboBoxStyle.DropDownList);
                if (name == null || !All(form).OfType<Button>().Any(x => x.Text.Replace("&", "") == "Open"))
                    return false;
                name.Text = path;
                return Click("Open")(form);
            };
        }

        private static System.Collections.Generic.IEnumerable<Control> All(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (var inner in All(child))
                    yield return inner;
            }
        }
    }

    public static class Wait
    {
        public static void Until(Func<bool> condition, string what, int seconds = 30)
        {
            var time = Stopwatch.StartNew();
            while (!condition())
            {
                if (time.Elapsed.TotalSeconds > seconds)
                    throw new TimeoutException("Timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }
    }

    public static class Temp
    {
        public static string Folder(string name)
        {
            var path = Path.Combine(Path.GetTempPath(), "flax-tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(path);
            return path;
        }

        public static void CopyFolder(string src, string dst)
        {
            foreach (var file in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(dst, file.Substring(src.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }
    }
}
