using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using FlaxClient.Engine.Jobs;
using FlaxClient.UI;
using FlaxClient.Utilities;

namespace FlaxClient.Engine
{
    public class EngineVersion
    {
        /// <summary>
        /// Versions from this bound up to LastBetaVersion count as beta; anything below it is
        /// alpha.
        /// </summary>
        private static readonly Version FirstBetaVersion = new Version(0, 6, 6190);
        /// <summary>
        /// Inclusive upper bound of beta. System.Version ranks a four-part value such as 1.0.6212.1
        /// above it, so such a build is not beta.
        /// </summary>
        private static readonly Version LastBetaVersion = new Version(1, 0, 6212);
        /// <summary>
        /// The three SDK bounds form half-open ranges that do not overlap. Versions below 1.6.6340
        /// need no SDK, and CheckDotnet never flags them.
        /// </summary>
        private static readonly Version FirstDotnet7Version = new Version(1, 6, 6340);
        private static readonly Version FirstDotnet8Version = new Version(1, 8, 6500);
        private static readonly Version FirstDotnet10Version = new Version(1, 13, 7005);

        /// <summary>
        /// Shared by all instances. CheckDotnet sets all three to true after its first probe, so
        /// the SDK check runs at most once per session.
        /// </summary>
        private static bool HasDotnet7 = false;
        private static bool HasDotnet8 = false;
        private static bool HasDotnet10 = false;

        /// <summary>
        /// Tried in order, and the first match wins. The "project" group becomes the key that Open
        /// compares against its project path.
        /// </summary>
        private static readonly Regex[] FlaxEditorTitleRegexs =
        {
            new Regex(@"Flax Editor - '(?<project>(.*))' \((?<bit>[0-9][0-9])-bit\)"),
            new Regex(@"Flax Editor (?<version>(.*)) - '(?<project>(.*))'"),
        };

        /// <summary>
        /// Non-closable, topmost notice shown while project files are generated.
        /// </summary>
        class GeneratingProjectFilesPopup : Form
        {
            public GeneratingProjectFilesPopup()
            {
                // Form
                SuspendLayout();
                Label label1 = new Label
                {
                    Dock = DockStyle.Fill,
                    Location = new System.Drawing.Point(0, 0),
                    Size = new System.Drawing.Size(364, 69),
                    Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238))),
                    Name = "label1",
                    TabIndex = 0,
                    Text = "Generating scripts project files...",
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                };
                AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                AutoScaleMode = AutoScaleMode.Font;
                ClientSize = new System.Drawing.Size(364, 69);
                Controls.Add(label1);
                FormBorderStyle = FormBorderStyle.FixedSingle;
                Icon = Properties.Resources.Icon;
                MaximizeBox = false;
                MinimizeBox = false;
                Name = "GeneratingProjectFilesPopup";
                SizeGripStyle = SizeGripStyle.Hide;
                StartPosition = FormStartPosition.CenterScreen;
                Text = "Generating scripts project files";
                TopMost = true;
                ResumeLayout(true);
                // Paints the label at once, because the caller blocks in a polling loop right
                // after Show.
                Update();
            }

            protected override CreateParams CreateParams
            {
                get
                {
                    var cp = base.CreateParams;
                    cp.ClassStyle |= 0x00000200; // No close button
                    return cp;
                }
            }
        }

        /// <summary>
        /// Describes engine version (for compatibility, browser displays data).
        /// </summary>
        public System.Version Version { get; private set; }

        /// <summary>
        /// True if this is Alpha.
        /// </summary>
        public bool IsAlpha => Version < FirstBetaVersion;

        /// <summary>
        /// True if this is Beta (not production build).
        /// </summary>
        public bool IsBeta => Version >= FirstBetaVersion && Version <= LastBetaVersion;

        /// <summary>
        /// True if this is Dev Build (compiled from sources).
        /// </summary>
        public bool IsDevBuild => File.Exists(Path.Combine(RootFolder, "GenerateProjectFiles.bat"));

        /// <summary>
        /// True if use .NET 7 for builds.
        /// </summary>
        public bool UseDotnet7 => Version >= FirstDotnet7Version && Version < FirstDotnet8Version;

        /// <summary>
        /// True if use .NET 8 for builds.
        /// </summary>
        public bool UseDotnet8 => Version >= FirstDotnet8Version && Version < FirstDotnet10Version;

        /// <summary>
        /// True if use .NET 10 for builds.
        /// </summary>
        public bool UseDotnet10 => Version >= FirstDotnet10Version;

        /// <summary>
        /// True if use 64-bit version of the engine (otherwise 32-bit).
        /// </summary>
        public static bool Use64Bit => true;

        /// <summary>
        /// Path to the root engine project directory.
        /// </summary>
        public string RootFolder { get; }

        /// <summary>
        /// Title textual representation.
        /// </summary>
        public string Name
        {
            // Example: version 1.8.6500.3 gives "1.8.3", because the build part is left out. A
            // branch name replaces the number entirely. Only one suffix is added, in this
            // priority: nickname, dev, alpha, beta.
            get
            {
                string name = Version.ToString(2);

                if (Version.Revision > 0)
                    name += string.Format(".{0}", Version.Revision);

                // if is a custom build, show the custom build name
                if (!string.IsNullOrEmpty(Info.Branch))
                    name = (Info.Branch + " branch");

                if (!string.IsNullOrEmpty(Info.EngineNickname))
                    name += " (" + Info.EngineNickname + ")";
                else if (IsDevBuild)
                    name += " (dev)";
                else if (IsAlpha)
                    name += " (alpha)";
                else if (IsBeta)
                    name += " (beta)";

                return name;
            }
        }

        /// <summary>
        /// Last opened project by the engine.
        /// </summary>
        private string _lastOpenedProject;

        /// <summary>
        /// Command line arguments passed to runtime.
        /// </summary>
        private string _cmdLineArgs;

        /// <summary>
        /// Cached path to the engine executable file.
        /// </summary>
        private string _executablePath;

        /// <summary>
        /// The active engine process.
        /// </summary>
        private Process _process;

        /// <summary>
        /// Time of the last engine startup request.
        /// </summary>
        private DateTime _lastOpenProjectTime = DateTime.MinValue;

        /// <summary>
        /// Cached version fetched from the web server.
        /// </summary>
        public UpdateManager.VersionInfo VersionInfo;

        /// <summary>
        /// True if version has updated
        /// </summary>
        public bool HasUpdate;

        /// <summary>
        /// True if editor is being updated.
        /// </summary>
        public bool IsUpdating;

        /// <summary>
        /// Gets true if engine is running.
        /// </summary>
        public bool IsRunning => _process?.HasExited == false;

        /// <summary>
        /// Gets the engine executable file path.
        /// </summary>
        public string ExecutablePath => _executablePath;

        /// <summary>
        /// Project info loaded from .flaxproj.
        /// </summary>
        public ProjectInfo Info;

        /// <summary>
        /// Gets the release notes URL.
        /// </summary>
        public string ReleaseNotesUrl => string.Format("https://docs.launcher.example/manual/release-notes/{0}_{1}/index.html", Version.Major, Version.Minor);

        /// <summary>
        /// Initializes a new instance of the <see cref="EngineVersion"/> class.
        /// </summary>
        /// <param name="path">The path to the engine root (e.g. C:\FlaxAPI\127.0.6227).</param>
        public EngineVersion(string path)
        {
            // The executable path must be resolved before GetVersion, which reads the version from
            // that file.
            RootFolder = path;
            GetExePath(path, out _executablePath);
            Version = GetVersion(_executablePath);
            Utilities.Logger.Instance.Write("Engine version {0} in '{1}'", Version, RootFolder);

            var projectPath = Path.Combine(path, "Flax.flaxproj");
            // A Flax.flaxproj at the root marks an engine project. Otherwise, project info is
            // created for the install with the engine's own version.
            if (File.Exists(projectPath))
            {
                Info = ProjectInfo.Load(projectPath);
            }
            else
            {
                Info = new ProjectInfo
                {
                    ProjectFolderPath = path,
                    Name = "Flax",
                    Version = Version,
                };
            }
        }

        /// <summary>
        /// Fetches real version from the executable file. Returns true if value has changed (for example after engine reinstall/recompilation).
        /// </summary>
        public bool CheckVersion()
        {
            var version = GetVersion(_executablePath);
            // GetVersion normalizes part counts, so an unchanged file yields an equal Version.
            // System.Version treats 1.8.6500 and 1.8.6500.0 as different.
            if (Version != version)
            {
                Utilities.Logger.Instance.Write("Engine version change from {0} to {2} in '{1}'", Version, RootFolder, version);
                Version = version;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks whether the given path contains valid engine installation that can be used with the launcher.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>True if installation is okay, otherwise false.</returns>
        public static bool IsValidInstallation(string path)
        {
            if (!Directory.Exists(path))
                return false;
            // GetExePath returns true when no executable was found.
            if (GetExePath(path, out _))
                return false;
            return true;
        }

        /// <summary>
        /// Returns false once FlaxEditor.exe is found, with exePath set. Returns true and sets
        /// exePath to null when none of the folders has it.
        /// </summary>
        private static bool GetExePath(string root, out string exePath)
        {
            var editorFolder = Path.Combine(root, "Binaries", "Editor", Use64Bit ? "Win64" : "Win32");
            // The order sets precedence: Development, then Debug, then Release editor builds, then
            // the binary-build layout. The first existing exe is used.
            var testDirs = new[]
            {
                // Monolithic
                Path.Combine(editorFolder, "Development"),
                Path.Combine(editorFolder, "Debug"),
                Path.Combine(editorFolder, "Release"),
                // Binary build
                Path.Combine(root, Use64Bit ? "Win64" : "Win32"),
            };
            foreach (var subfolder in testDirs)
            {
                exePath = Path.Combine(subfolder, "FlaxEditor.exe");
                if (File.Exists(exePath))
                    return false;
            }

            exePath = null;
            return true;
        }

        /// <summary>
        /// Updates the engine version.
        /// </summary>
        public void Update()
        {
            VersionsManager.Instance.UpdateVersion(this);
        }

        /// <summary>
        /// Unlinks the user version.
        /// </summary>
        public void Unlink()
        {
            VersionsManager.Instance.UnlinkVersion(this);
        }

        /// <summary>
        /// Uninstalls custom engine version.
        /// </summary>
        public void Uninstall()
        {
            VersionsManager.Instance.UninstallVersion(this);
        }

        /// <summary>
        /// Opens the packages management windows.
        /// </summary>
        public void ManagePackages()
        {
            VersionsManager.Instance.ManagePackages(this);
        }

        /// <summary>
        /// Generates project files for the given project folder.
        /// </summary>
        /// <param name="projectPath">The project folder path.</param>
        public void GenProjectFiles(string projectPath)
        {
            Logger.Instance.Write("Generate script project files for project '{0}' with engine {1}", projectPath, Version);

            // Clear log file
            var projectLogFile = "Cache/Intermediate/ProjectFileLog.txt";
            // The relative log path serves twice. It goes to Flax.Build as -logfile, resolved
            // against the working directory (the project folder), and it is combined here to
            // locate the same file.
            var projectLogFilePath = Path.Combine(projectPath, projectLogFile);
            try
            {
                // A stale log is removed so that a later failure never offers an old log. A failed
                // delete is ignored.
                if (File.Exists(projectLogFilePath))
                    File.Delete(projectLogFilePath);
            }
            catch (Exception)
            {
                // ignored
            }

            string filename;
            string arguments;
            string flaxBuildPath = Path.Combine(RootFolder, "Binaries/Tools/Flax.Build.exe");
            if (File.Exists(flaxBuildPath))
            {
                // Use Flax.Build.exe if it's available (it supports start without engine compiled yet)
                filename = flaxBuildPath;
                arguments = "-genproject -verbose -log -logfile=\"" + projectLogFile + "\"";
            }
            else
            {
                // Use engine to regenerate scripting project files
                filename = ExecutablePath;
                // Fallback when Flax.Build.exe is absent. The engine executable regenerates the
                // files itself, with the project path single-quoted.
                arguments = string.Format("-project '{0}' -genProjectFiles", projectPath);
            }

            var startInfo = new ProcessStartInfo
            {
                WorkingDirectory = projectPath,
                FileName = filename,
                Arguments = arguments,
                UseShellExecute = false,
                CreateNoWindow = true,
            };

            var p = Process.Start(startInfo);
            if (p == null)
            {
                MessageBox.Show("Failed to generate scripts project files.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            GeneratingProjectFilesPopup popup = new GeneratingProjectFilesPopup();
            popup.Show();
            // Blocks the caller but keeps pumping UI messages every 30 ms, so the popup and main
            // window stay responsive.
            while (!p.HasExited)
            {
                Application.DoEvents();
                Thread.Sleep(30);
            }
            if (p.ExitCode != 0)
            {
                // Error
                popup.Close();
                // The log exists only if Flax.Build wrote it. The engine fallback does not pass
                // -logfile.
                if (File.Exists(projectLogFilePath))
                {
                    if (MessageBox.Show("Failed to generate scripts project files.\nDo you want to see the log?", "Error", MessageBoxButtons.OKCancel, MessageBoxIcon.Error) == DialogResult.OK)
                    {
                        Process.Start("notepad.exe", projectLogFilePath);
                    }
                }
                else
                {
                    MessageBox.Show("Failed to generate scripts project files.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                p.Close();
                return;
            }
            p.Close();
            popup.Close();
        }

        public void EditStartupArgs()
        {
            EditStartupArgsDialog dialog = new EditStartupArgsDialog();
            dialog.Args = _cmdLineArgs;
            dialog.ShowDialog(Client.Instance.MainWindow);
            if (dialog.DialogResult == DialogResult.OK)
            {
                // Goes through the StartupArgs setter, so the dialog text is normalized.
                StartupArgs = dialog.Args;
            }
        }

        /// <summary>
        /// Gets or sets the engine startup arguments.
        /// </summary>
        public string StartupArgs
        {
            get => _cmdLineArgs;
            set
            {
                // Line breaks and tabs become spaces, so the arguments stay on one command line.
                // Empty or whitespace-only input is stored as null, which lets Open test for null
                // alone.
                if (value != null)
                {
                    value = value.Replace('\r', ' ');
                    value = value.Replace('\n', ' ');
                    value = value.Replace('\t', ' ');
                    value = value.Trim();
                }
                _cmdLineArgs = string.IsNullOrEmpty(value) ? null : value;
            }
        }

        /// <summary>
        /// Runs the engine (blocking operations can be used, method can be called from the worker jobs in a background).
        /// </summary>
        /// <param name="project">The project to open.</param>
        public void Open(Project project)
        {
            if (project != null)
                Open(project.RootFolder);
        }

        /// <summary>
        /// Processes whose title is empty or matches no regex yield a pair with a null key. They
        /// are not filtered out, so callers must check Key.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, Process>> FindOpenedProjects()
        {
            return Platform.GetProcesses()
                           .Where(p => Platform.ProcessProperty(p, a => a.ProcessName) == "FlaxEditor")
                           .Select(process =>
                           {
                               string title = process.MainWindowTitle;
                               if (string.IsNullOrEmpty(title))
                                   return new KeyValuePair<string, Process>(null, null);
                               foreach (var regex in FlaxEditorTitleRegexs)
                               {
                                   var m = regex.Match(title);
                                   if (m.Success)
                                       return new KeyValuePair<string, Process>(m.Groups["project"].Value.Trim(), process);
                               }
                               return new KeyValuePair<string, Process>(null, null);
                           });
        }

        private bool CheckDotnet()
        {
            // A flag is set only if this version needs that SDK and it has not been confirmed this
            // session.
            bool invalidDotnet7 = !HasDotnet7 && UseDotnet7;
            bool invalidDotnet8 = !HasDotnet8 && UseDotnet8;
            bool invalidDotnet10 = !HasDotnet10 && UseDotnet10;

            if (invalidDotnet7 || invalidDotnet8 || invalidDotnet10)
            {
                // Set before probing, so later calls return false whatever this probe finds, for
                // any engine version.
                HasDotnet7 = true; // No need to check again this session
                HasDotnet8 = true;
                HasDotnet10 = true;
                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        FileName = "dotnet",
                        Arguments = "--list-sdks",
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true,
                    };
                    var p = Process.Start(startInfo);
                    if (p != null)
                    {
                        // If dotnet is still running after 10 s, reading ExitCode throws. The
                        // catch below then treats the SDK as missing.
                        p.WaitForExit(10000);
                        var result = p.StandardOutput.ReadToEnd() ?? string.Empty;
                        Logger.Instance.Write($"\"{startInfo.FileName} {startInfo.Arguments}\" returned with exit code {p.ExitCode}");
                        if (result.Length != 0)
                            Logger.Instance.Write(result);
                        if (p.ExitCode == 0)
                        {
                            var lines = result.Split('\n');
                            foreach (var line in lines)
                            {
                                // Each line looks like "8.0.100 [path]". The text before the first
                                // space is the SDK version.
                                int idx = line.IndexOf(' ');
                                if (idx != -1)
                                {
                                    var sdkVersion = line.Substring(0, idx).Trim();
                                    // "10." is tested as its own prefix, so a 1.x SDK never counts
                                    // as 10.
                                    bool isDotnet10 = sdkVersion.StartsWith("10.");
                                    bool isDotnet8 = sdkVersion.StartsWith("8.");
                                    bool isDotnet7 = sdkVersion.StartsWith("7.");

                                    if ((invalidDotnet10 && isDotnet10) ||
                                        (invalidDotnet8 && isDotnet8) ||
                                        (invalidDotnet7 && (isDotnet7 || isDotnet8))) // .NET 8 is backwards compatible with .NET 7
                                    {
                                        Logger.Instance.Write("Found .NET " + sdkVersion + " SDK");
                                        // Returning false means a usable SDK exists and the editor
                                        // may start.
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // ignored
                }

                // Reached on a failed probe, a non-zero exit, or no matching SDK. Opens the
                // download page for the required major version. Returning true tells the caller to
                // abort the launch.
                string version = "7";
                if (UseDotnet10)
                    version = "10";
                else if (UseDotnet8)
                    version = "8";
                string info = "Missing .NET " + version + " SDK";
                Logger.Instance.Write("");
                Process.Start("https://dotnet.microsoft.com/en-us/download/dotnet/" + version + ".0");
                MessageBox.Show("Missing .NET " + version + " SDK installation required to run Flax Editor.", info, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the engine (blocking operations can be used, method can be called from the worker jobs in a background).
        /// </summary>
        /// <param name="projectPath">The cached project path to open.</param>
        public void Open(string projectPath)
        {
            // Startups closer than 2 s apart are dropped. The timestamp is set only after the
            // already-open check, so focusing an open editor does not start the window.
            var now = DateTime.UtcNow;
            if (now - _lastOpenProjectTime < TimeSpan.FromSeconds(2.0))
            {
                Logger.Instance.Write("Blocking too frequent engine startup.");
                return;
            }

            // Check if it's already opened
            var opened = FindOpenedProjects()?.FirstOrDefault(x => x.Key == projectPath);
            // With no match, FirstOrDefault yields a default pair whose Key is null, so checking
            // Key, not HasValue, detects a real match.
            if (opened?.Key != null)
            {
                Logger.Instance.Write("Project is {0} is already opened.", projectPath);
                if (opened.Value.Value != null)
                    Platform.FocusMainWindow(opened.Value.Value);
                return;
            }
            _lastOpenProjectTime = now;

            bool isProjectOpen = File.Exists(Path.Combine(projectPath, "Flax.flaxproj"));
            // A folder holding Flax.flaxproj is an engine project. It is launched with the engine
            // registered at that path, without startup args and without tracking the process in
            // _process.
            if (isProjectOpen)
            {
                Logger.Instance.Write("Starting engine {0}.", projectPath);

                // Open the engine project with its own engine version
                VersionsManager.Instance.CheckNewEngineVersion(projectPath);
                var version = VersionsManager.Instance.FindVersionByPath(projectPath);
                if (version != null)
                {
                    if (version.CheckDotnet())
                        return;

                    Tools.RunAsDesktopUser(version.ExecutablePath, null);
                }
                else
                {
                    MessageBox.Show("Cannot open engine project.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return;
            }

            if (CheckDotnet())
                return;

            Logger.Instance.Write("Open project '{0}' with engine {1}", projectPath, Version);

            // Focus the window of the last opened project if it's still active, instead of starting another editor
            var process = _process;
            // Reuses the editor only when the tracked process is alive and was started for this
            // same path.
            if (IsRunning && _lastOpenedProject == projectPath && process != null)
            {
                // Focus instance window
                Tools.SetForegroundWindow(process.MainWindowHandle);
                return;
            }

            var exePath = ExecutablePath;

            if (string.IsNullOrEmpty(projectPath))
            {
                MessageBox.Show("Cannot open editor without project.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (!Directory.Exists(projectPath))
            {
                MessageBox.Show("Project '" + projectPath + "' is missing.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (!File.Exists(exePath))
            {
                MessageBox.Show("Missing engine executable file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            Logger.Instance.Write("Starting engine {0} executable '{1}' with project path '{2}'", this.Version, exePath, projectPath);

            _lastOpenedProject = projectPath;

            // The project path is single-quoted. The normalized user args are appended after it.
            var args = string.Format("-project '{0}'", projectPath);
            if (_cmdLineArgs != null)
                args += " " + _cmdLineArgs;
            _process = Tools.RunAsDesktopUser(exePath, args);
            if (_process != null)
            {
                // Required for Exited to fire. The handler clears _process, so IsRunning and the
                // reuse check above see the exit.
                _process.EnableRaisingEvents = true;
                _process.Exited += OnProcessExited;

                // Assume the engine project is opened (could use polling of FindOpenedProjects but it takes a bit much and could give false positive if engine opens and crashes)
                WaitJob waitJob = new WaitJob($"Opening project {Path.GetFileName(projectPath)}...", 3000);
                JobsManager.Instance.Run(waitJob);
            }
        }

        private void OnProcessExited(object sender, EventArgs e)
        {
            // Raised on a worker thread, not the UI thread.
            _process = null;
        }

        private static Version GetVersion(string path)
        {
            var fileInfo = FileVersionInfo.GetVersionInfo(path);
            // A zero build gives a two-part version. A revision is kept only when the fourth part
            // parses as positive. Example: "1.8.6500.0" gives 1.8.6500, and "1.8.6500.2" gives
            // 1.8.6500.2.
            if (fileInfo.FileBuildPart <= 0)
                return new Version(fileInfo.FileMajorPart, fileInfo.FileMinorPart);
            var split = fileInfo.FileVersion.Split('.');
            if (split.Length == 4 && int.TryParse(split[3], out int revision) && revision > 0)
                return new Version(fileInfo.FileMajorPart, fileInfo.FileMinorPart, fileInfo.FileBuildPart, revision);
            return new Version(fileInfo.FileMajorPart, fileInfo.FileMinorPart, fileInfo.FileBuildPart);
        }
    }
}
