/*
 * Associates .flaxproj files with a ProgID under HKEY_CLASSES_ROOT that points to the running
 * executable. The ProgID defines an icon, an Open verb that passes -openProject with the file
 * path, and a verb that passes -genProjectFiles. Writing there needs admin rights, so a
 * non-elevated process starts itself elevated with -registerFileExtensions and waits for it to
 * exit. The result is then verified through IsRegistered.
 */
using Microsoft.Win32;
using System.Windows.Forms;
using FlaxClient.Utilities;

namespace FlaxClient
{
    /// <summary>
    /// Provides global shell integrations with file extensions.
    /// </summary>
    internal static class ShellIntegration
    {
        /// <summary>
        /// Extension key whose default value points to the ProgID below.
        /// </summary>
        private const string FileExtension = ".flaxproj";
        private const string ProgID = "Flax.ProjectFile";

        /// <summary>
        /// Gets a value indicating whether file extensions are registered.
        /// </summary>
        public static bool IsRegistered
        {
            // Only the ProgID's DefaultIcon value is checked, and it must equal the quoted current
            // executable path. After the executable moves, this reads false again.
            get
            {
                try
                {
                    using (var extKey = Registry.ClassesRoot.OpenSubKey(ProgID))
                    {
                        if (extKey != null)
                        {
                            using (var iconKey = extKey.OpenSubKey("DefaultIcon"))
                            {
                                if (iconKey != null)
                                {
                                    return (string)iconKey.GetValue(string.Empty) == '"' + Application.ExecutablePath + '"';
                                }
                            }
                        }
                        return false;
                    }
                }
                catch
                {
                    // Any registry access error is reported as not registered.
                    return false;
                }
            }
        }

        /// <summary>
        /// Registers file extensions.
        /// </summary>
        public static void RegisterFileExtensions()
        {
            Logger.Instance.Write("Registering file extensions association");
            Logger.Instance.Write("Extensions: " + FileExtension);
            Logger.Instance.Write("ID: " + ProgID);

            // When already elevated, the keys are written in this process; otherwise the elevated
            // child writes them and this process blocks until it finishes.
            if (Tools.IsElevated)
            {
                // Write registry
                RegisterFileExtensionsElevated();
            }
            else
            {
                // Start elevated process
                var activeProcess = Tools.RunAsAdmin(Application.ExecutablePath, "-registerFileExtensions");

                // Wait for the end
                activeProcess.WaitForExit();
            }

            // Checked after either path, so the result message reflects what was actually written,
            // not whether the child ran.
            if (IsRegistered)
            {
                Logger.Instance.Write("Done!");
                MessageBox.Show("Flax project files extension has been registered!", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                Logger.Instance.Write("Failed to register file extensions!");
                MessageBox.Show("Failed to register file extensions!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Registers file extensions in registry. Has to be called as admin.
        /// </summary>
        public static void RegisterFileExtensionsElevated()
        {
            // Quoting keeps an executable path with spaces as one argument in the shell commands.
            var command = '"' + Application.ExecutablePath + '"';

            using (var extKey = Registry.ClassesRoot.CreateSubKey(FileExtension))
            {
                // The extension's default value links it to the ProgID.
                extKey.SetValue(string.Empty, ProgID);
            }
            using (var progKey = Registry.ClassesRoot.CreateSubKey(ProgID))
            {
                using (var iconKey = progKey.CreateSubKey("DefaultIcon"))
                {
                    // The same quoted string is used as the icon source and as the start of both
                    // commands, so IsRegistered can compare against it.
                    iconKey.SetValue(string.Empty, command);
                }
                using (var shell = progKey.CreateSubKey("shell"))
                {
                    using (var open = shell.CreateSubKey("open"))
                    {
                        open.SetValue(string.Empty, "Open");
                        using (var openCommand = open.CreateSubKey("command"))
                        {
                            // The shell replaces %1 with the opened file's path, giving a command
                            // like "<exe>" -openProject "C:\Game\Game.flaxproj".
                            openCommand.SetValue(string.Empty, command + " -openProject \"%1\"");
                        }
                    }
                    using (var genProject = shell.CreateSubKey("genproj"))
                    {
                        genProject.SetValue(string.Empty, "Generate scripts project files");
                        // The Icon value shows the executable's icon next to this verb in the
                        // context menu.
                        genProject.SetValue("Icon", command);
                        using (var genCommand = genProject.CreateSubKey("command"))
                        {
                            // Runs the executable with -genProjectFiles and the clicked file's
                            // path.
                            genCommand.SetValue(string.Empty, command + " -genProjectFiles \"%1\"");
                        }
                    }
                }
            }
        }
    }
}
