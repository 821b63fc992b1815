/*
 * Runs the launcher's main loop on the thread that calls Run. It logs details about the machine,
 * sets the zip code page and TLS version, starts the embedded Chromium runtime and shows the main
 * window. It then pumps window messages every 20 ms until an exit is requested. Other code signals
 * the loop through NotifyUpdate and RequestExit. Each sets a flag under the shared lock, and the
 * loop reads that flag under the same lock, so the update button is always shown from the loop's
 * thread. After exit, the loop closes the window and shuts down CEF.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using FlaxClient.Engine;
using FlaxClient.Utilities;
using Microsoft.VisualBasic.Devices;
using Console = System.Console;

namespace FlaxClient
{
    sealed class Client
    {
        /// <summary>
        /// Pause between loop passes. At 20 ms the loop checks messages and flags about 50 times
        /// per second.
        /// </summary>
        const int SleepTimeMs = 20;

        /// <summary>
        /// Set by NotifyUpdate, which may run on any thread, and cleared by the loop once the
        /// update button is shown. It is read and written only under _locker.
        /// </summary>
        bool _launcherUpdateFlag = false;

        /// <summary>
        /// Guards both flags and the shutdown block, so a flag can't change while the loop is
        /// handling it.
        /// </summary>
        object _locker = new object();
        /// <summary>
        /// Declared volatile so IsExiting can read it without taking the lock.
        /// </summary>
        volatile bool _exitFlag = false;
        MainWindow _mainWindow;

        /// <summary>
        /// Created eagerly when the type loads. The private constructor keeps this the only
        /// instance.
        /// </summary>
        static Client _instance = new Client();

        /// <summary>
        /// Gets the client app instance.
        /// </summary>
        public static Client Instance => _instance;

        /// <summary>
        /// Gets the main window UI.
        /// </summary>
        public MainWindow MainWindow => _mainWindow;

        /// <summary>
        /// Gets a value indicating whether this app is exiting.
        /// </summary>
        public bool IsExiting => _exitFlag;

        private Client()
        {
        }

        /// <summary>
        /// Blocks until exit is requested. Program starts all modules before calling this, so
        /// Logger already has its file open. If CEF fails to start, it returns before any window
        /// exists.
        /// </summary>
        public void Run()
        {
            Logger.Instance.Write("{0}, version {1}", Constants.AppName, Constants.Version);
            Logger.Instance.Write("Backend: {0}", Constants.BackendUrl);
            var computerInfo = new ComputerInfo();
            Logger.Instance.Write("Base directory: {0}", Environment.CurrentDirectory);
            // TotalPhysicalMemory is in bytes, and dividing twice by 1024 gives MB; for example,
            // 17179869184 becomes 16384.
            Logger.Instance.Write("Total RAM: {0} MB", computerInfo.TotalPhysicalMemory / 1024 / 1024);
            Logger.Instance.Write("Processors Count: {0}, Machine Name: {1}", Environment.ProcessorCount, Environment.MachineName);
            Logger.Instance.Write("{0} {1} {2}, {3}-bit", computerInfo.OSFullName, computerInfo.OSVersion, computerInfo.OSPlatform, Environment.Is64BitOperatingSystem ? 64 : 32);
            Logger.Instance.Write("System Directory: " + Environment.SystemDirectory);
            Logger.Instance.Write("System Page Size: " + Tools.BytesToText(Environment.SystemPageSize));
            Logger.Instance.Write("User Name: {0}, Culture: {1}", Environment.UserName, computerInfo.InstalledUICulture.EnglishName);
            var screens = Screen.AllScreens;
            for (int i = 0; i < screens.Length; i++)
            {
                var screen = screens[i];
                Logger.Instance.Write("Screen {0}: {1}, Working Area: {2}, Bits Per Pixel: {3}, Is Primary: {4}, Device: {5}", i, screen.Bounds, screen.WorkingArea, screen.BitsPerPixel, screen.Primary, screen.DeviceName);
            }
            var textInfo = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo;
            Logger.Instance.Write("OEM  Code Page = " + textInfo.OEMCodePage);
            Logger.Instance.Write("ANSI Code Page = " + textInfo.ANSICodePage);

            // Init packages
            ICSharpCode.SharpZipLib.Zip.ZipStrings.CodePage = 437; // Code page 437 (CP437): Original IBM PC character set. Also known as MS-DOS Latin US or in Java as Cp437.
            // Assigns TLS 1.2 as the only protocol for requests made through ServicePointManager.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            // Init CEF
            CefSharpSettings.WcfEnabled = true;
            var settings = new CefSettings();
            settings.CefCommandLineArgs.Add("disable-pdf-extension", "1"); // This disables Chrome's PDF viewer
            settings.CachePath = System.IO.Path.Combine(Constants.CacheFolderPath, "BrowserCache");
            settings.UserAgent = "flax";
            // CEF must start before MainWindow is built, because its pages host browser controls.
            if (!Cef.Initialize(settings))
            {
                Cef.Shutdown();
                Logger.Instance.Write("Cannot init Cef Sharp!");
                MessageBox.Show("Cannot init Cef Sharp", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Cef.EnableHighDPISupport();
            Logger.Instance.Write("CEF version: {0}, CEF Sharp version: {1}, Chromium version: {2}", Cef.CefVersion, Cef.CefSharpVersion, Cef.ChromiumVersion);
            
            // Create the launcher UI
            _mainWindow = new MainWindow();
            // Show is used instead of Application.Run, so the window only responds to input
            // because the loop below calls DoEvents.
            _mainWindow.Show();
            
            // Loop
            bool isRunning = true;
            while (isRunning)
            {
                // Process UI
                Application.DoEvents();

                // Process messages
                lock (_locker)
                {
                    // The loop stops at the end of the pass in which the flag is seen, after that
                    // pass's sleep.
                    if (_exitFlag)
                    {
                        isRunning = false;
                    }
                    // The flag is cleared before the button is shown, so each batch of
                    // NotifyUpdate calls shows the button once.
                    if (_launcherUpdateFlag)
                    {
                        _launcherUpdateFlag = false;
                        _mainWindow.MenuControl.ShowUpdateButton();
                    }
                }

                // Don't overload CPU
                Thread.Sleep(SleepTimeMs);
            }

            // Exit
            lock (_locker)
            {
                // Closing the window runs MainWindow.OnClosed, which calls RequestExit. Monitor
                // locks are re-entrant on the same thread, so that nested lock doesn't block, and
                // the flag is already set.
                _mainWindow.Close();
                Cef.Shutdown();
            }
        }

        /// <summary>
        /// Notify that the launcher needs an update.
        /// </summary>
        public void NotifyUpdate()
        {
            lock (_locker)
            {
                // Later calls made before the loop handles the flag are ignored, so
                // "Client.NotifyUpdate" is logged once per update.
                if (_launcherUpdateFlag == false)
                {
                    Logger.Instance.Write("Client.NotifyUpdate");
                    _launcherUpdateFlag = true;
                }
            }
        }

        /// <summary>
        /// Requests to exit the app.
        /// </summary>
        public void RequestExit()
        {
            lock (_locker)
            {
                // Makes repeated exit requests harmless; only the first one is logged and sets the
                // flag.
                if (_exitFlag == false)
                {
                    Logger.Instance.Write("Client.RequestExit");
                    _exitFlag = true;
                }
            }
        }
    }
}
