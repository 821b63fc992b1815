/*
 * Tests the main window's menu and login strip with real pointer clicks through xdotool, after
 * converting menu coordinates to screen points on the UI thread. The login page is driven by
 * calling the LauncherProxy methods its script would call. Launcher state carries over between
 * tests in the collection, so these tests restore what they change: the server is restarted after
 * being stopped, and the user is logged out in a finally block. Results are read from the window's
 * controls, the manager singletons and Client.log in the cache folder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using FlaxClient.Engine;
using FlaxClient.UI;
using Xunit;

namespace FlaxClient.Tests
{
    /// <summary>
    /// The menu and the login strip, clicked as a user clicks them, and the login page's calls.
    /// </summary>
    [Collection("Launcher")]
    public class MenuTests
    {
        private readonly LauncherFixture _launcher;

        public MenuTests(LauncherFixture launcher)
        {
            _launcher = launcher;
        }

        private UI.Menu Menu => _launcher.Window.MenuControl;

        private LauncherProxy Proxy => _launcher.Window.Proxy;

        /// <summary>
        /// Clicks the menu at the point (in the menu's own coordinates).
        /// </summary>
        private void ClickMenu(int x, int y)
        {
            // PointToScreen needs the control's handle, so it runs on the UI thread; the click
            // then goes through the X server as a user's click does.
            var point = _launcher.UI(() => Menu.PointToScreen(new Point(x, y)));
            LauncherProcess.Click(point.X, point.Y);
        }

        /// <summary>
        /// The strip is taken to sit at the menu's bottom, so this clicks at half the width and 14
        /// pixels above the bottom edge.
        /// </summary>
        private void ClickLoginStrip() => ClickMenu(Menu.Width / 2, _launcher.UI(() => Menu.Height) - 14);

        private string Log => File.ReadAllText(Path.Combine(Constants.CacheFolderPath, "Client.log"));

        [Fact]
        public void ClickingAMenuItemShowsItsPage()
        {
            var pages = _launcher.UI(() => _launcher.Window.Pages);
            for (int i = pages.Length - 1; i >= 0; i--)
            {
                // Items are taken to start at y = 176 + 40 and to be 44 pixels tall, so each click
                // hits an item's middle; item 2, for example, is clicked at 216 + 88 + 22 = 326.
                ClickMenu(100, 176 + 40 + 44 * i + 22);
                var page = pages[i];
                Wait.Until(() => _launcher.UI(() => _launcher.Window.CurrentPage) == page, "the page " + page.Text);
            }
        }

        [Fact]
        public void EngineItemShowsItsBadgeWhenANewerReleaseExists()
        {
            var engine = _launcher.UI(() => _launcher.Window.GetPage<EnginePage>());
            // The version list holds only dev builds, yet the engine item should show its badge
            // while the news item shows none.
            Assert.Empty(VersionsManager.Instance.Versions.Where(x => !x.IsDevBuild));
            Assert.True(_launcher.UI(() => engine.HasNotification));
            Assert.False(_launcher.UI(() => _launcher.Window.GetPage<NewsPage>().HasNotification));
        }

        /// <summary>
        /// Clicks the login strip and checks that the login page is shown and stays, waiting for its script.
        /// </summary>
        private void ShowLoginPage()
        {
            ClickLoginStrip();
            Wait.Until(() => _launcher.UI(() => _launcher.Window.Controls.Contains(_launcher.Window.Login)), "the login page");
            // Gives a page that fails to load time to remove itself again, so the check below
            // shows that the login page stayed and the menu is out.
            System.Threading.Thread.Sleep(2000);
            Assert.True(_launcher.UI(() => _launcher.Window.Controls.Contains(_launcher.Window.Login) && !_launcher.Window.Controls.Contains(Menu)));
        }

        [Fact]
        public void LoginPageThatFailsToLoadReturnsToThePages()
        {
            // Stops the server so the login page cannot load; Start in finally restarts it on the
            // same port and data folder for later tests.
            _launcher.Server.Dispose();
            try
            {
                ClickLoginStrip();
                Wait.Until(() => Log.Contains("Login page error") && _launcher.UI(() => _launcher.Window.Controls.Contains(Menu)), "the login page to fail and hide");
            }
            finally
            {
                _launcher.Server.Start();
            }
            Assert.False(_launcher.UI(() => _launcher.Window.Controls.Contains(_launcher.Window.Login)));
        }

        [Fact]
        public void LoginPageCallsLogInGiveTheUserAndTheirVersionsAndLogOut()
        {
            var window = _launcher.Window;
            ShowLoginPage();
            Proxy.OnOffline();
            Assert.False(_launcher.UI(() => window.Controls.Contains(window.Login)));

            ShowLoginPage();
            // Passes the JSON the login script would send: user Ann with one version, "1.6
            // (beta)", which should become the newest version once logged in.
            Proxy.OnGetEngineInfo("{ \"username\": \"Ann\", \"versions\": [ { \"name\": \"1.6 (beta)\", \"version\": \"1.6.6330\", \"packages\": [] } ] }");
            Proxy.OnLogin();
            Assert.True(UserManager.Instance.IsLoggedIn);
            Assert.False(_launcher.UI(() => window.Controls.Contains(window.Login)));
            // A second OnLogin while already logged in must leave the user logged in.
            Proxy.OnLogin();
            Assert.True(UserManager.Instance.IsLoggedIn);
            try
            {
                Assert.Equal("Ann", UpdateManager.Instance.EngineUser.Username);
                Assert.Equal("1.6 (beta)", UpdateManager.Instance.NewestVersion.Name);

                // Logged in, the strip's menu offers the file extensions registration, which reports success
                var answered = false;
                // WithDialogs runs this on the UI thread, so the strip's menu opens there while a
                // background task waits 1.5 s and clicks an entry. The loop pumps messages with
                // DoEvents for up to 20 s, so that the task's Invoke calls, the click and the
                // message box all get handled, and it stops once OK has been clicked.
                var said = _launcher.WithDialogs(() =>
                {
                    Task.Run(() =>
                    {
                        System.Threading.Thread.Sleep(1500);
                        // The entry is taken to be 2 rows of 22 pixels plus 10 below the strip's
                        // click point, and 20 pixels right of centre.
                        ClickMenu(Menu.Width / 2 + 20, _launcher.UI(() => Menu.Height) - 14 + 2 * 22 + 10);
                    });
                    ClickLoginStrip();
                    var time = System.Diagnostics.Stopwatch.StartNew();
                    while (!answered && time.Elapsed.TotalSeconds < 20)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(20);
                    }
                }, form => answered = Dialogs.Click("OK")(form)).FirstOrDefault();
                Assert.Contains("Flax project files extension has been registered!", said);
                Assert.True(ShellIntegration.IsRegistered);
            }
            finally
            {
                // Runs even if an assertion fails, so later tests start logged out.
                Proxy.OnLogout();
            }
            Assert.False(UserManager.Instance.IsLoggedIn);
            // Logging out should clear the username and drop the version that the login added.
            Assert.Equal(string.Empty, UpdateManager.Instance.EngineUser.Username);
            Assert.DoesNotContain(UpdateManager.Instance.Versions, x => x.Name == "1.6 (beta)");
        }
    }
}
