/*
 * Tests the Engine page's bound versions object and the engine version dialog by calling them as
 * their page scripts would. Each test installs what it needs through the Install helper and
 * removes it in a finally block. Install picks a release the local server offers, installs it into
 * a temporary folder on the UI thread, then polls until the jobs are idle and the version is
 * listed. Dialogs are answered by handlers given to WithDialogs. The fixture is shared by the
 * whole Launcher collection, so a version left behind would change what later tests see.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FlaxClient.Engine;
using FlaxClient.UI;
using Xunit;

namespace FlaxClient.Tests
{
    /// <summary>
    /// The Engine page and the install dialog, as their views' scripts call them.
    /// </summary>
    [Collection("Launcher")]
    public class EngineTests
    {
        /// <summary>
        /// Shared fixture: it runs code on the UI thread, holds the launcher window and the local
        /// server, and answers dialogs.
        /// </summary>
        private readonly LauncherFixture _launcher;

        public EngineTests(LauncherFixture launcher)
        {
            _launcher = launcher;
        }

        /// <summary>
        /// Read through the fixture's UI call on each access, because the page is a control of the
        /// launcher window.
        /// </summary>
        private EnginePage Page => _launcher.UI(() => _launcher.Window.GetPage<EnginePage>());

        /// <summary>
        /// The object bound under "versions", the same one page script calls, as the
        /// "versions.update(...)" strings from GetOptions show.
        /// </summary>
        private EnginePage.Wrapper Versions => LauncherFixture.Bound<EnginePage.Wrapper>(Page, "versions");

        /// <summary>
        /// The wrapper addresses versions by their position in the manager's list, so each call
        /// resolves the index again. A version that is not listed gives -1.
        /// </summary>
        private static int IndexOf(EngineVersion version) => VersionsManager.Instance.Versions.IndexOf(version);

        /// <summary>
        /// Installs the server's build with the packages, as the install dialog does, and waits for its jobs.
        /// </summary>
        private EngineVersion Install(string version, params int[] packages) => Install(_launcher, version, packages);

        /// <summary>
        /// First throws when the server offers no build with this exact version string, for example
        /// "1.4.6100" or the nightly "0.0". The target folder is Flax_ plus the release name,
        /// inside the temporary engines folder.
        /// </summary>
        internal static EngineVersion Install(LauncherFixture launcher, string version, params int[] packages)
        {
            var info = UpdateManager.Instance.Versions.First(x => x.Version == version);
            var path = Path.Combine(Temp.Folder("engines"), "Flax_" + info.Name);
            // The install is only started here; WaitForVersion waits for its jobs to end.
            launcher.UI(() => VersionsManager.Instance.InstallVersion(info, path, packages.ToList()));
            return WaitForVersion(path);
        }

        private static EngineVersion WaitForVersion(string path)
        {
            // Both conditions are needed: jobs can be idle before the version is listed, and the
            // version can be listed while jobs still run.
            Wait.Until(() => !JobsManager.Instance.IsRunning && VersionsManager.Instance.FindVersionByPath(path) != null, "the install of " + path);
            return VersionsManager.Instance.FindVersionByPath(path);
        }

        private void Remove(params EngineVersion[] versions) => Remove(_launcher, versions);

        internal static void Remove(LauncherFixture launcher, params EngineVersion[] versions)
        {
            // Only versions still in the list are unlinked, so finally blocks can pass a null or
            // an already uninstalled version. The loop walks the argument array, not the list that
            // UnlinkVersion changes.
            foreach (var version in versions.Where(VersionsManager.Instance.Versions.Contains))
                launcher.UI(() => VersionsManager.Instance.UnlinkVersion(version));
        }

        [Fact]
        public void AddVersionOffersReleasesNotInstalledAndInstallsTheChosenPackages()
        {
            var path = Path.Combine(Temp.Folder("engines"), "Flax_1.5");
            string[] offered = null;
            string defaultPath = null;
            bool[] checkedByDefault = null;
            // The dialog picks 1.5, reads its defaults, then installs packages 0 and 2 into the
            // chosen folder.
            _launcher.WithDialogs(() => Versions.AddVersion(), form =>
            {
                var wrapper = LauncherFixture.Bound<EngineVersionDialog.Wrapper>(form, "wrapper");
                offered = wrapper.Versions;
                wrapper.SetSelectedIndex(Array.IndexOf(offered, "1.5"));
                defaultPath = wrapper.GetDefaultPath();
                checkedByDefault = Enumerable.Range(0, wrapper.PackagesCount).Select(wrapper.GetPackageDefaultChecked).ToArray();
                // The folder and the package indexes go in as an object array, as page script
                // passes them.
                wrapper.DoIt(path, new object[] { 0, 2 });
                return true;
            });
            var version = WaitForVersion(path);
            try
            {
                // Releases come newest first and the nightly comes last.
                Assert.Equal(new[] { "1.5", "1.4", "master branch (daily)" }, offered);
                Assert.Equal("Flax_1.5", Path.GetFileName(defaultPath));
                Assert.Equal(new[] { true, true, false }, checkedByDefault);
                // "1.5" resolves to its newest build, 6300, not 6200. Package 2 brings the Linux
                // platform files, and package 1, which was left out, leaves no Windows folder.
                Assert.Equal(new Version(1, 5, 6300), version.Version);
                Assert.Same(version, VersionsManager.Instance.CurrentVersion);
                Assert.True(File.Exists(Path.Combine(path, "Win64", "FlaxEditor.exe")));
                Assert.True(File.Exists(Path.Combine(path, "Source", "Platforms", "Linux", "Platform.txt")));
                Assert.False(Directory.Exists(Path.Combine(path, "Source", "Platforms", "Windows")));

                // Installed releases are no longer offered
                _launcher.WithDialogs(() => Versions.AddVersion(), form =>
                {
                    offered = LauncherFixture.Bound<EngineVersionDialog.Wrapper>(form, "wrapper").Versions;
                    // The dialog is closed without installing anything.
                    form.Close();
                    return true;
                });
                Assert.Equal(new[] { "1.4", "master branch (daily)" }, offered);
            }
            finally
            {
                Remove(version);
            }
        }

        [Fact]
        public void InstallingTheNightlyPatchesItsBranchAndCommit()
        {
            var version = Install("0.0", 0, 1);
            try
            {
                // The nightly's project file carries the branch and commit of the server's data.
                // Its name becomes "master branch", and it has no update.
                var project = ProjectInfo.Load(Path.Combine(version.RootFolder, "Flax.flaxproj"));
                Assert.Equal("master", project.Branch);
                Assert.Equal("4f2c1e9a7b", project.Commit);
                Assert.Equal("master branch", version.Name);
                Assert.False(version.HasUpdate);
            }
            finally
            {
                Remove(version);
            }
        }

        [Fact]
        public void InstallRefusesAnInvalidOrUsedFolder()
        {
            var installed = Install("1.4.6100", 0);
            try
            {
                // The handler skips every form except the install dialog. The two other handlers
                // click OK on the two messages that follow.
                var said = _launcher.WithDialogs(() => Versions.AddVersion(), form =>
                {
                    if (!(form is EngineVersionDialog))
                        return false;
                    var wrapper = LauncherFixture.Bound<EngineVersionDialog.Wrapper>(form, "wrapper");
                    // BeginInvoke queues the two DoIt calls until the handler returns, so the
                    // message boxes they open reach the Click handlers.
                    form.BeginInvoke(new Action(() =>
                    {
                        wrapper.DoIt("relative/folder", new object[] { 0 });
                        wrapper.DoIt(installed.RootFolder, new object[] { 0 });
                        form.Close();
                    }));
                    return true;
                }, Dialogs.Click("OK"), Dialogs.Click("OK"));
                // There is one entry per shown form, in order: the install dialog, the relative
                // folder's message, then the used folder's message.
                Assert.Equal(3, said.Length);
                Assert.Contains("Selected folder is invalid for engine installation.", said[1]);
                Assert.Contains("Selected folder already contains engine installation.", said[2]);
            }
            finally
            {
                Remove(installed);
            }
        }

        [Fact]
        public void NothingToInstallOrNoDistributionInfoIsSaid()
        {
            var releases = Path.Combine(_launcher.Server.Data, "releases");
            var runs = Path.Combine(_launcher.Server.Data, "github");
            var aside = Temp.Folder("aside");
            // Moving these folders aside leaves the server offering only 1.4.6100 and no nightly.
            Directory.Move(Path.Combine(releases, "1.5.6200"), Path.Combine(aside, "1.5.6200"));
            Directory.Move(Path.Combine(releases, "1.5.6300"), Path.Combine(aside, "1.5.6300"));
            Directory.Move(runs, Path.Combine(aside, "github"));
            EngineVersion installed = null;
            try
            {
                // Both lists are fetched again so that the server's reduced data takes effect.
                UpdateManager.Instance.GatherPublicEngineInfo();
                UpdateManager.Instance.GatherGithubInfo();
                installed = Install("1.4.6100", 0);
                var said = _launcher.WithDialogs(() => Versions.AddVersion(), Dialogs.Click("OK"));
                Assert.Contains("You have all available engine versions already installed!", said.Single());

                // With no release left, there is no distribution info, and a different message is
                // shown.
                Directory.Move(Path.Combine(releases, "1.4.6100"), Path.Combine(aside, "1.4.6100"));
                UpdateManager.Instance.GatherPublicEngineInfo();
                said = _launcher.WithDialogs(() => Versions.AddVersion(), Dialogs.Click("OK"));
                Assert.Contains("Failed to fetch the engine distribution info.", said.Single());
            }
            finally
            {
                Remove(installed);
                // The github folder goes back first, so the loop then finds only release folders.
                // The lists are fetched again afterwards so that later tests see every release.
                Directory.Move(Path.Combine(aside, "github"), runs);
                foreach (var folder in Directory.GetDirectories(aside))
                    Directory.Move(folder, Path.Combine(releases, Path.GetFileName(folder)));
                UpdateManager.Instance.GatherPublicEngineInfo();
                UpdateManager.Instance.GatherGithubInfo();
            }
        }

        [Fact]
        public void AnOlderBuildShowsItsUpdateAndUpdateReplacesIt()
        {
            // The older 1.5 build is installed so that the server's 1.5.6300 counts as its update.
            var version = Install("1.5.6200", 0, 1);
            try
            {
                var index = IndexOf(version);
                Assert.Equal("1.5", Versions.Names[index]);
                Assert.True(Versions.HasUpdate(index));
                Assert.Contains($"versions.update({index})", Versions.GetOptions(index));
                Assert.True(_launcher.UI(() => Page.HasNotification));

                Versions.Update(index);
                // Update runs as jobs, so the test waits for both the version's own flag and the
                // job queue.
                Wait.Until(() => !version.IsUpdating && !JobsManager.Instance.IsRunning, "the update");
                Assert.Equal(new Version(1, 5, 6300), version.Version);
                Assert.False(version.HasUpdate);
                // The update keeps the installed packages (0 and 1), so Windows files from the new
                // build are present and Linux files are absent.
                Assert.Equal("Windows platform files of 1.5.6300", File.ReadAllText(Path.Combine(version.RootFolder, "Source", "Platforms", "Windows", "Platform.txt")).Trim());
                Assert.False(Directory.Exists(Path.Combine(version.RootFolder, "Source", "Platforms", "Linux")));
            }
            finally
            {
                Remove(version);
            }
        }

        [Fact]
        public void ManagePackagesAddsAndRemovesPackages()
        {
            var version = Install("1.5.6300", 0, 1);
            try
            {
                bool editing = false;
                bool[] checkedNow = null;
                _launcher.WithDialogs(() => Versions.ManagePackages(IndexOf(version)), form =>
                {
                    var wrapper = LauncherFixture.Bound<EngineVersionDialog.Wrapper>(form, "wrapper");
                    // Opened for an installed version, the dialog is in edit mode, and its default
                    // checks mirror the installed packages 0 and 1.
                    editing = wrapper.IsEditing();
                    checkedNow = Enumerable.Range(0, wrapper.PackagesCount).Select(wrapper.GetPackageDefaultChecked).ToArray();
                    // The folder is null because an edit keeps the version's folder. Switching to
                    // packages 0 and 2 adds Linux, drops Windows and keeps the editor.
                    wrapper.DoIt(null, new object[] { 0, 2 });
                    return true;
                });
                Wait.Until(() => !JobsManager.Instance.IsRunning, "the packages change");
                Assert.True(editing);
                Assert.Equal(new[] { true, true, false }, checkedNow);
                Assert.True(File.Exists(Path.Combine(version.RootFolder, "Source", "Platforms", "Linux", "Platform.txt")));
                Assert.False(Directory.Exists(Path.Combine(version.RootFolder, "Source", "Platforms", "Windows")));
                Assert.True(File.Exists(version.ExecutablePath));
            }
            finally
            {
                Remove(version);
            }
        }

        [Fact]
        public void SetAsDefaultChangesTheDefaultVersionAndItsRegistry()
        {
            var older = Install("1.4.6100", 0);
            var newer = Install("1.5.6300", 0);
            try
            {
                // The newest install becomes the default, and the default's options offer no
                // setDefault.
                Assert.Same(newer, VersionsManager.Instance.CurrentVersion);
                Assert.DoesNotContain("versions.setDefault", Versions.GetOptions(IndexOf(newer)));
                Versions.SetDefault(IndexOf(older));
                Assert.Same(older, VersionsManager.Instance.CurrentVersion);
                Assert.Equal(IndexOf(older), Versions.DefaultIndex);
                var registry = File.ReadAllLines(Path.Combine(Constants.CacheFolderPath, "Versions.txt"));
                // The registry's first line is the index of the default entry, and the entries
                // follow it. If the first line is "0", the second line holds the default version's
                // root folder.
                Assert.Equal(older.RootFolder, registry[int.Parse(registry[0]) + 1]);
            }
            finally
            {
                Remove(older, newer);
            }
        }

        [Fact]
        public void EditStartupArgsKeepsThemForTheEditorAndTheRegistry()
        {
            var version = Install("1.5.6300", 0);
            try
            {
                _launcher.WithDialogs(() => Versions.EditStartupArgs(IndexOf(version)), form =>
                {
                    if (!(form is EditStartupArgsDialog dialog))
                        return false;
                    // " -debug\r\n-log " becomes "-debug  -log": each of \r and \n turns into a
                    // space and the ends are trimmed, which leaves two spaces.
                    dialog.Args = " -debug\r\n-log ";
                    return Dialogs.Click("OK")(form);
                });
                Assert.Equal("-debug  -log", version.StartupArgs);

                VersionsManager.Instance.SaveRegistry();
                // The data file holds the root folder, a key and then its value, each on its own
                // line.
                Assert.Equal(new[] { version.RootFolder, "cmd-args", "-debug  -log" }, File.ReadAllLines(Path.Combine(Constants.CacheFolderPath, "VersionsData.txt")));

                // Cancel leaves the startup arguments as they were.
                _launcher.WithDialogs(() => Versions.EditStartupArgs(IndexOf(version)), Dialogs.Click("Cancel"));
                Assert.Equal("-debug  -log", version.StartupArgs);
            }
            finally
            {
                Remove(version);
            }
        }

        [Fact]
        public void UninstallAsksThenUnlinksAndDeletesTheVersion()
        {
            var version = Install("1.4.6100", 0);
            try
            {
                // Cancel keeps the version listed. OK unlinks it and deletes its folder, which
                // leaves nothing for the finally block to remove.
                var said = _launcher.WithDialogs(() => Versions.Uninstall(IndexOf(version)), Dialogs.Click("Cancel"));
                Assert.Contains("Uninstall engine version 1.4?", said.Single());
                Assert.Contains(version, VersionsManager.Instance.Versions);

                _launcher.WithDialogs(() => Versions.Uninstall(IndexOf(version)), Dialogs.Click("OK"));
                Assert.DoesNotContain(version, VersionsManager.Instance.Versions);
                Assert.False(Directory.Exists(version.RootFolder));
            }
            finally
            {
                Remove(version);
            }
        }
    }
}
