/*
 * Starts the built launcher as a separate process against a home folder and the shared stub
 * server, then checks what it leaves behind: files, registry keys, logs and windows.
 * HomeWithEngine writes the registry files that make a copied engine build the default, and
 * CopyLauncher gives each test a private launcher folder so that self-updates and registrations
 * point at that copy. Tests that expect a dialog take a snapshot of the windows with that title
 * before starting, so WaitForNewWindow can pick out the window this launcher opened.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace FlaxClient.Tests
{
    /// <summary>
    /// The launcher started as its own process: command line actions, the self-update and the crash report.
    /// </summary>
    [Collection("Launcher")]
    public class ProcessTests
    {
        private readonly LauncherFixture _launcher;

        public ProcessTests(LauncherFixture launcher)
        {
            _launcher = launcher;
        }

        /// <summary>
        /// A copy of the launcher's build in a folder of its own.
        /// </summary>
        private static string CopyLauncher()
        {
            var folder = Path.Combine(Path.GetTempPath(), "flax-launcher-" + Guid.NewGuid().ToString("N"));
            // The build output is found by climbing five folders up from the stub server's bin
            // folder; the whole folder is copied, so an update that overwrites files changes only
            // this copy.
            Temp.CopyFolder(Path.GetFullPath(Path.Combine(StubServer.Bin, "../../../../../src/bin/Debug/net48")), folder);
            return Path.Combine(folder, "FlaxClient.exe");
        }

        /// <summary>
        /// A home folder whose launcher registry lists a copy of the server's engine build as the default.
        /// </summary>
        private string HomeWithEngine(string build, params string[] versionsData)
        {
            var home = Temp.Folder("home");
            var engine = Path.Combine(Temp.Folder("engine"), "Flax");
            Temp.CopyFolder(Path.Combine(_launcher.Server.Data, build), engine);
            // Versions.txt starts with the index of the default version, followed by the engine
            // folders, so index 0 selects this engine.
            LauncherProcess.WriteVersions(home, 0, engine);
            if (versionsData.Length != 0)
                File.WriteAllLines(Path.Combine(home, ".config", "Flax", "VersionsData.txt"), new[] { engine }.Concat(versionsData));
            return home;
        }

        /// <summary>
        /// A null exe is passed through to LauncherProcess unchanged.
        /// </summary>
        private LauncherProcess Run(string home, string args, string exe = null) => new LauncherProcess(_launcher.Server, home, args, exe);

        [Fact]
        public void OpenProjectCommandOpensTheProjectWithItsEngineAndStartupArgs()
        {
            var home = HomeWithEngine("releases/1.5.6300/Editor", "cmd-args", "-fast");
            var project = ProjectsTests.MakeProject("FromCommand");
            using (var launcher = Run(home, $"-openProject \"{Path.Combine(project, "FromCommand.flaxproj")}\"", CopyLauncher()))
            {
                Assert.True(launcher.WaitForExit());
                // The editor writes its command line to this file; the test expects "-project" and
                // the folder, then the engine's saved startup arguments ("-fast").
                Assert.Equal($"-project {project} -fast", File.ReadAllText(Path.Combine(project, "Cache", "EditorArgs.txt")));
                Assert.Equal(new Version(1, 5, 6300), Engine.Project.Load(project).LastOpenedVersion);
                // The launcher's project registry is written as UTF-16, so it has to be read with
                // Encoding.Unicode.
                Assert.Contains(project, File.ReadAllLines(Path.Combine(launcher.CacheFolder, "Projects.txt"), System.Text.Encoding.Unicode));
            }
        }

        [Theory]
        [InlineData("releases/1.5.6300/Editor")]
        [InlineData("github/runs/1001/Windows-Editor")]
        public void GenProjectFilesCommandGeneratesTheScriptsProject(string build)
        {
            var project = ProjectsTests.MakeProject("Scripts");
            using (var launcher = Run(HomeWithEngine(build), $"-genProjectFiles \"{project}\"", CopyLauncher()))
            {
                Assert.True(launcher.WaitForExit());
                Assert.True(File.Exists(Path.Combine(project, "Scripts.csproj")));
                Assert.True(File.Exists(Path.Combine(project, "Cache", "Intermediate", "ProjectFileLog.txt")));
            }
        }

        [Fact]
        public void GenProjectFilesCommandReportsAFailure()
        {
            var project = Temp.Folder("old");
            File.WriteAllText(Path.Combine(project, "Project.xml"), "<Project><Name>Old</Name></Project>");
            // Error windows that are already open are recorded so that WaitForNewWindow returns
            // only the one this launcher shows.
            var known = LauncherProcess.FindWindows("Error");
            using (var launcher = Run(HomeWithEngine("releases/1.5.6300/Editor"), $"-genProjectFiles \"{project}\"", CopyLauncher()))
            {
                // The error window has to be closed before the process can exit.
                LauncherProcess.Close(LauncherProcess.WaitForNewWindow("Error", known));
                Assert.True(launcher.WaitForExit());
                // The folder holds only an old Project.xml, so project generation fails and its
                // log states that no project file was found.
                Assert.Contains("no project file found", File.ReadAllText(Path.Combine(project, "Cache", "Intermediate", "ProjectFileLog.txt")));
            }
        }

        [Fact]
        public void RegisterFileExtensionsCommandWritesTheKeysTheLauncherReads()
        {
            var home = Temp.Folder("home");
            var exe = CopyLauncher();
            using (var launcher = Run(home, "-registerFileExtensions", exe))
            {
                Assert.True(launcher.WaitForExit());
                Assert.Equal(0, launcher.Process.ExitCode);
            }
            // Checked after the process has exited, so the launcher's registry writes have been
            // flushed to disk.
            Assert.Equal("Flax.ProjectFile", RegistryValue(".flaxproj"));
            Assert.Equal($"\"{exe}\"", RegistryValue("Flax.ProjectFile", "DefaultIcon"));
            Assert.Equal($"\"{exe}\" -openProject \"%1\"", RegistryValue("Flax.ProjectFile", "shell", "open", "command"));
            Assert.Equal($"\"{exe}\" -genProjectFiles \"%1\"", RegistryValue("Flax.ProjectFile", "shell", "genproj", "command"));
        }

        /// <summary>
        /// Reads a default value of the classes registry as the launcher's process left it (this runtime keeps the
        /// machine's registry as XML files, and this process may hold an older copy of the keys).
        /// </summary>
        private static string RegistryValue(params string[] key)
        {
            // Each key part becomes a lower-cased folder under ClassesRoot, and the key's values
            // are stored in values.xml inside the deepest folder.
            var file = Path.Combine(new[] { "/etc/mono/registry/ClassesRoot" }.Concat(key.Select(x => x.ToLowerInvariant())).Concat(new[] { "values.xml" }).ToArray());
            // The value with an empty name attribute is the key's default value.
            return XDocument.Load(file).Descendants("value").First(x => (string)x.Attribute("name") == string.Empty).Value;
        }

        [Fact]
        public void LauncherUpdateReplacesTheFilesAndRestartsTheLauncher()
        {
            var update = Path.Combine(_launcher.Server.Data, "launcher", "33");
            // A marker file is added to the update that the server offers as version 33; finding
            // it beside the copied exe proves that the update's files were copied over.
            File.WriteAllText(Path.Combine(update, "Updated.txt"), "33");
            var exe = CopyLauncher();
            var home = Temp.Folder("home");
            var known = LauncherProcess.FindWindows("Flax Launcher");
            using (var launcher = Run(home, string.Empty, exe))
            {
                var window = LauncherProcess.WaitForNewWindow("Flax Launcher", known);
                var log = Path.Combine(launcher.CacheFolder, "Client.log");
                // The update button is clicked only after the log shows that the page was told
                // about the update.
                Wait.Until(() => File.ReadAllText(log).Contains("Client.NotifyUpdate"), "the update notification");
                System.Threading.Thread.Sleep(500);
                var geometry = LauncherProcess.Geometry(window);
                // The click lands at a fixed offset from the window's top-left corner; the
                // assertions below expect it to start the update, which ends this process.
                LauncherProcess.Click(geometry.X + 110, geometry.Y + 760 - 20 - 24 - 8 - 14);
                Assert.True(launcher.WaitForExit());
                Assert.Equal("33", File.ReadAllText(Path.Combine(Path.GetDirectoryName(exe), "Updated.txt")));
                // The first launcher window is added to the known ones, so the window found here
                // belongs to the restarted process.
                var restarted = LauncherProcess.WaitForNewWindow("Flax Launcher", known.Concat(new[] { window }).ToArray());
                LauncherProcess.Close(restarted);
                // The restarted launcher writes to the same log; "Log end." shows that it has shut
                // down before the temp folders are cleaned up.
                Wait.Until(() => File.Exists(log) && File.ReadAllText(log).Contains("Log end."), "the restarted launcher to close");
            }
        }

        [Fact]
        public void ALauncherFarBehindAsksBeforeItShowsTheUpdateButton()
        {
            // A private server is used because the update folder is renamed, and the shared
            // server's data has to stay unchanged.
            using (var server = new StubServer())
            {
                // Offering version 40 instead of 33 makes the running launcher far enough behind
                // that it asks first, in a "Launcher update" dialog.
                Directory.Move(Path.Combine(server.Data, "launcher", "33"), Path.Combine(server.Data, "launcher", "40"));
                var known = LauncherProcess.FindWindows("Launcher update");
                using (var launcher = new LauncherProcess(server, Temp.Folder("home"), string.Empty, CopyLauncher()))
                {
                    // Closing the question counts as skipping it: the log records the skip, and
                    // the update button is still shown afterwards.
                    LauncherProcess.Close(LauncherProcess.WaitForNewWindow("Launcher update", known));
                    var log = Path.Combine(launcher.CacheFolder, "Client.log");
                    Wait.Until(() => File.ReadAllText(log).Contains("Client.NotifyUpdate"), "the update button");
                    Assert.Contains("User skipped the update", File.ReadAllText(log));
                }
            }
        }

        [Fact]
        public void UnhandledExceptionWritesTheCrashReportAndEndsTheLauncher()
        {
            var home = HomeWithEngine("releases/1.5.6300/Editor");
            var engine = File.ReadAllLines(Path.Combine(home, ".config", "Flax", "Versions.txt"))[1];
            // An unparsable engine project file makes Json.NET throw, and the exception goes
            // unhandled, which triggers the crash report.
            File.WriteAllText(Path.Combine(engine, "Flax.flaxproj"), "{ broken");
            var known = LauncherProcess.FindWindows("Error");
            using (var launcher = Run(home, string.Empty))
            {
                LauncherProcess.Close(LauncherProcess.WaitForNewWindow("Error", known));
                Assert.True(launcher.WaitForExit());
                // The crash report is written to the launcher's cache folder under the sections
                // that are checked below.
                var report = File.ReadAllText(Path.Combine(launcher.CacheFolder, "FlaxCrashLog.txt"));
                Assert.Contains("[General Info]", report);
                Assert.Contains("Application: FlaxClient", report);
                Assert.Contains("[Exception Info]", report);
                Assert.Contains("Newtonsoft.Json.JsonReaderException", report);
                Assert.Contains("[System Info]", report);
                Assert.Contains("Operating System", report);
            }
        }
    }
}
