/*
 * Entry point of the launcher. It sets the working directory to the executable's folder and makes
 * sure the cache folder exists. Three command-line switches each run one action and return without
 * any UI. Otherwise it waits briefly for another instance that holds the named mutex, then holds
 * the mutex for the whole run. With the mutex held, it registers the modules, starts them in
 * order, runs the client loop and then calls OnExit on them in the same order.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using FlaxClient.Engine;
using FlaxClient.Utilities;

namespace FlaxClient
{
    static class Program
    {
        /// <summary>
        /// Probes the name by trying to create and own the mutex. If the mutex already existed, it
        /// reports it as in use. Otherwise it releases and disposes the mutex at once, so the probe
        /// doesn't keep the name.
        /// </summary>
        static bool IsMutexUsed(string name)
        {
            bool createdNew;
            using (var mutex = new Mutex(true, name, out createdNew))
            {
                if (!createdNew)
                    return true;
                mutex.ReleaseMutex();
            }
            return false;
        }

        /// <summary>
        /// The path is everything after the first word past the executable path that contains '-'.
        /// Example: -openProject "C:\P\Game.flaxproj" gives C:\P.
        /// </summary>
        static Project OnProjectCmd(string cmdLine)
        {
            // Skip the executable path (quoted or up to the first space), then the command switch
            int index = cmdLine.IndexOf('-', cmdLine.StartsWith("\"") ? cmdLine.IndexOf('"', 1) : cmdLine.IndexOf(' '));
            // Moves index past the switch word to the next space. If no space follows, index
            // reaches Length and the path becomes empty.
            while (index < cmdLine.Length && cmdLine[index] != ' ')
                index++;

            var path = cmdLine.Substring(index).Trim();
            // Removes the first and last characters as a pair of quotes.
            if (path.StartsWith("\"") || path.StartsWith("'"))
                path = path.Substring(1, path.Length - 2);
            if (path.EndsWith(".flaxproj", StringComparison.OrdinalIgnoreCase))
                path = Path.GetDirectoryName(path);

            // These managers are started here because this path runs before any module is
            // registered, and CheckProject depends on them.
            VersionsManager.Instance.OnStart();
            ProjectsManager.Instance.OnStart();
            var project = ProjectsManager.Instance.CheckProject(path);
            if (project == null)
                MessageBox.Show("Failed to load project.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return project;
        }

        [STAThread]
        static void Main()
        {
            // Makes relative paths resolve against the executable's folder.
            Environment.CurrentDirectory = Application.StartupPath;
            if (!Directory.Exists(Constants.CacheFolderPath))
                Directory.CreateDirectory(Constants.CacheFolderPath);

            // Handle command line actions
            var cmdLine = Environment.CommandLine;
            // Switches are found by substring, checked in this order, and the first match wins.
            // Each one returns before the mutex is taken or any window is created.
            if (cmdLine.Contains("-registerFileExtensions"))
            {
                ShellIntegration.RegisterFileExtensionsElevated();
                return;
            }
            if (cmdLine.Contains("-openProject"))
            {
                OnProjectCmd(cmdLine)?.Open();
                return;
            }
            if (cmdLine.Contains("-genProjectFiles"))
            {
                OnProjectCmd(cmdLine)?.GenProjectFiles();
                return;
            }

            // Wait for the other instance to close
            int retries = 30;
            // Up to 30 tries of 100 ms each, about 3 seconds, for a previous instance to let go of
            // the mutex.
            while (retries-- > 0 && IsMutexUsed(Constants.AppMutexName))
                Thread.Sleep(100);

            bool createdNew;
            using (new Mutex(true, Constants.AppMutexName, out createdNew))
            {
                // If another instance still owns the mutex, this one exits silently.
                if (!createdNew)
                    return;

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // Register modules
                FlaxModule.Register(Logger.Instance);
                // Logger is registered first, so it opens its file before other modules start;
                // Logger.Write does nothing until then.
                FlaxModule.Register(JobsManager.Instance);
                FlaxModule.Register(LauncherUpdateManager.Instance);
                FlaxModule.Register(VersionsManager.Instance);
                FlaxModule.Register(ProjectsManager.Instance);
                FlaxModule.Register(PackagesManager.Instance);
                FlaxModule.Register(UserManager.Instance);
                FlaxModule.Register(UpdateManager.Instance);

                // The crash reporter is attached before any module starts.
                CrashReporting.CrashReporter.Attach();

                foreach (var module in FlaxModule.Modules)
                    module.OnStart();

                Client.Instance.Run();

                // Modules exit in registration order, so Logger closes its file before the other
                // modules run OnExit.
                foreach (var module in FlaxModule.Modules)
                    module.OnExit();
            }
        }
    }
}
