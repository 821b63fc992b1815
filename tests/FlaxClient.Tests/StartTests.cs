using System.IO;
using System.Linq;
using FlaxClient.UI;
using Xunit;

namespace FlaxClient.Tests
{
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
        }
    }
}
