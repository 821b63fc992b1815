/*
 * Integration tests that check a running launcher. The first test inspects the shared fixture's
 * launcher: its startup log, page titles, first page, visible menu and status bars, and module
 * order. The second test starts a separate launcher with a temporary home folder. That folder's
 * project list names an old-format project and a folder that does not exist. The test closes the
 * window and checks the files written on exit.
 */
using System.IO;
using System.Linq;
using FlaxClient.UI;
using Xunit;

namespace FlaxClient.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel with each other, so they do not
    /// compete over launcher windows.
    /// </summary>
    [Collection("Launcher")]
    public class StartTests
    {
        private readonly LauncherFixture _launcher;

        public StartTests(LauncherFixture launcher)
        {
            _launcher = launcher;
        }

        [Fact]
        public void StartShowsMainWindowWithMenuNewsAndStatus()
        {
            var log = File.ReadAllText(Path.Combine(Constants.CacheFolderPath, "Client.log"));
            Assert.Contains("Processors Count:", log);
            Assert.Contains("CEF version:", log);
            Assert.Equal(new[] { "News", "Store", "Learn", "Community", "Engine", "Projects", "Library" }, _launcher.UI(() => _launcher.Window.Pages.Select(x => x.Text).ToArray()));
            Assert.IsType<NewsPage>(_launcher.UI(() => _launcher.Window.CurrentPage));
            Assert.True(_launcher.UI(() => _launcher.Window.MenuControl.Visible && _launcher.Window.StatusControl.Visible));
            // The sequence comparison is order-sensitive, so adding or reordering modules means
            // updating this list.
            Assert.Equal(new[] { "Logger", "JobsManager", "LauncherUpdateManager", "VersionsManager", "ProjectsManager", "PackagesManager", "UserManager", "UpdateManager" }, FlaxModule.Modules.Select(x => x.GetType().Name));
        }

        [Fact]
        public void StartWithAnOldFormatProjectInTheListAndClosingTheWindowSavesTheRegistries()
        {
            var home = Temp.Folder("home");
            var project = Temp.Folder("old");
            File.WriteAllText(Path.Combine(project, "Project.xml"), "<Project><Name>Old Game</Name><Version>1</Version></Project>");
            var gone = Path.Combine(project, "Gone");
            Directory.CreateDirectory(Path.Combine(home, ".config", "Flax"));
            // The list is written as UTF-16 and read back with the same encoding.
            File.WriteAllLines(Path.Combine(home, ".config", "Flax", "Projects.txt"), new[] { project, gone }, System.Text.Encoding.Unicode);
            // Windows already open are recorded first so that WaitForNewWindow can single out the
            // one this process opens.
            var known = LauncherProcess.FindWindows("Flax Launcher");
            using (var launcher = new LauncherProcess(_launcher.Server, home))
            {
                LauncherProcess.Close(LauncherProcess.WaitForNewWindow("Flax Launcher", known));
                Assert.True(launcher.WaitForExit());
                Assert.False(File.Exists(Path.Combine(launcher.CacheFolder, "FlaxCrashLog.txt")));
                Assert.True(File.Exists(Path.Combine(launcher.CacheFolder, "Versions.txt")));
                var projects = File.ReadAllLines(Path.Combine(launcher.CacheFolder, "Projects.txt"), System.Text.Encoding.Unicode);
                Assert.Contains(project, projects);
                // The nonexistent folder is expected to be dropped when the registry is saved.
                Assert.DoesNotContain(gone, projects);
                Assert.Contains("Log end.", File.ReadAllText(Path.Combine(launcher.CacheFolder, "Client.log")));
            }
        }
    }
}
