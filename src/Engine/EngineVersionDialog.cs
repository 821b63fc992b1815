/*
 * Shows a modal dialog with an embedded Chromium page where the user picks an engine release and
 * its packages to install, or changes the packages of an installed version. Show builds the
 * release list. In install mode it drops duplicate releases and releases already installed, and
 * returns with a message if none remain. The constructor exposes a Wrapper to the page script as
 * "wrapper". The page reads names and package flags through it, asks it for folders, and finally
 * calls DoIt, which validates the input, hands the choice to VersionsManager and closes the
 * dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using CefSharp.WinForms;
using FlaxClient.Utilities;
using FlaxClient.UI;

namespace FlaxClient.Engine
{
    /// <summary>
    /// Dialog for selecting engine versions to install or modify.
    /// </summary>
    internal sealed class EngineVersionDialog : DialogBase
    {
        /// <summary>
        /// Wrapper class accessible from the contained web interface.
        /// </summary>
        public class Wrapper
        {
            /// <summary>
            /// Back-reference used to marshal work onto the dialog's UI thread, to call back into
            /// the page's script and to close the dialog.
            /// </summary>
            private EngineVersionDialog _parent;
            private FolderBrowserDialog _selectFolderDialog;
            private EngineVersion _version;
            /// <summary>
            /// Index into _versions that every package query, the default path and the install step
            /// read, so all of them describe the same release.
            /// </summary>
            private int _selectedIndex;
            private UpdateManager.VersionInfo[] _versions;

            public Wrapper(EngineVersionDialog parent, EngineVersion version, UpdateManager.VersionInfo[] versions)
            {
                _parent = parent;
                _version = version;
                _selectedIndex = 0;
                _versions = versions;
                // When editing, the selection starts at the entry whose VersionInfo equals the
                // edited version's. For example, with [A, B, C] and a version built from B, the
                // index becomes 1. If nothing matches, it stays 0.
                if (version != null)
                {
                    // When editing select version that matches current version
                    for (int i = 0; i < versions.Length; i++)
                    {
                        if (versions[i] == version.VersionInfo)
                        {
                            _selectedIndex = i;
                            break;
                        }
                    }
                }
            }

            public bool IsEditing()
            {
                return _version != null;
            }

            public int GetSelectedIndex()
            {
                return _selectedIndex;
            }

            public void SetSelectedIndex(int value)
            {
                // The release being modified cannot be swapped for another one, so changing the
                // selection is only allowed in install mode.
                if (_version != null)
                    throw new InvalidOperationException();
                _selectedIndex = value;
            }

            public string[] Versions
            {
                get
                {
                    // Names are returned in the same order as _versions, so an index chosen on the
                    // page maps straight back to GetSelectedIndex and SetSelectedIndex.
                    var result = new string[_versions.Length];
                    for (int i = 0; i < result.Length; i++)
                    {
                        result[i] = _versions[i].Name;
                    }
                    return result;
                }
            }

            public int PackagesCount => _versions[_selectedIndex].Packages.Length;

            public string GetPackageName(int index)
            {
                return _versions[_selectedIndex].Packages[index].Name;
            }

            public bool GetPackageRequried(int index)
            {
                return _versions[_selectedIndex].Packages[index].Required;
            }

            public bool GetPackageDefaultChecked(int index)
            {
                var package = _versions[_selectedIndex].Packages[index];
                // When editing, a required package is always shown checked. An optional one is
                // shown checked only if its target folder already exists under the installed root.
                // New installs use the package's Default flag instead.
                if (_version != null)
                {
                    // Check if has folder already
                    if (package.Required)
                        return true;
                    return Directory.Exists(Path.Combine(_version.RootFolder, package.TargetPath));
                }
                return package.Default;
            }

            public string GetDefaultPath()
            {
                if (_version != null)
                    return _version.RootFolder;

                // The base folder is chosen in three steps, and each later step overrides the
                // earlier ones: first the constant, then the parent of the entry assembly's
                // folder, then the folder that holds the current version's root.
                var result = Constants.DefaultInstallFolderPath;

                // Try setup directory if within Flax distribution
                var appDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location ?? string.Empty);
                if (!string.IsNullOrEmpty(appDirectory))
                {
                    // Steps up from the executable's folder to its parent, so the install lands
                    // beside the application rather than inside it.
                    appDirectory = Path.GetDirectoryName(appDirectory);
                    // Skips any path containing that source-tree fragment and keeps the constant
                    // instead.
                    if (appDirectory != null && Directory.Exists(appDirectory) && !appDirectory.Contains("FlaxStore\\src\\FlaxClient"))
                    {
                        result = appDirectory;
                    }
                }

                // Use path to the latest version
                var latestVersion = VersionsManager.Instance.CurrentVersion;
                if (latestVersion != null)
                {
                    var directory = Path.GetDirectoryName(latestVersion.RootFolder);
                    if (directory != null)
                    {
                        result = directory;
                    }
                }

                // Use path to the editor version being installed
                var versionInfo = _versions[_selectedIndex];
                // A blank or whitespace InstallName falls back to Name. For example, a current
                // root of C:\Engines\Flax_A and a selected release named B with no InstallName
                // give C:\Engines\Flax_B.
                return Path.Combine(result, "Flax_" + (string.IsNullOrWhiteSpace(versionInfo.InstallName) ? versionInfo.Name : versionInfo.InstallName));
            }

            public void SelectFolder(string value)
            {
                //now use a dialog to let the user choose the folder
                if(_selectFolderDialog == null)
                {
					// The folder dialog is created on first use and reused afterwards. Only
					// SelectedPath is refreshed on each call.
					_selectFolderDialog = new FolderBrowserDialog();
					_selectFolderDialog.Description = "Select engine installation destination folder";
                    _selectFolderDialog.ShowNewFolderButton = true;
                    _selectFolderDialog.RootFolder = Environment.SpecialFolder.MyComputer;
                }

                //point it to the supplied folder if exists
                _selectFolderDialog.SelectedPath = value;

                //show the dialog on the UI thread
                Tools.InvokeOnUiThreadIfRequired(_parent, select);
            }

            private void select()
            {
                // Nothing is sent to the page if the user cancels, so the page keeps its previous
                // path.
                if (_selectFolderDialog.ShowDialog() == DialogResult.OK)
                {
                    var folder = _selectFolderDialog.SelectedPath;
                    // Validate selected folder
                    if (!Path.IsPathRooted(folder) || new DirectoryInfo(folder).Parent == null)
                        folder = GetDefaultPath();
                    // Backslashes become '<' in the string handed to onFolderSelected, so the
                    // script argument contains no backslashes.
                    var folderUnix = folder.Replace('\\', '<');
                    _parent._browser.ExecuteScriptAsync("onFolderSelected", folderUnix);
                }
            }

            public void DoIt(string installPath, object[] selected)
            {
                // Marshals to the UI thread because DoItSafe shows message boxes and closes the
                // form.
                Tools.InvokeOnUiThreadIfRequired(_parent, new Action<string, object[]>(DoItSafe), installPath, selected);
            }

            public void DoItSafe(string installPath, object[] selected)
            {
                // Every element the page sends must be a boxed int; any other element type makes
                // Cast throw here, before any install or modify work starts.
                var selectedList = selected.Cast<int>().ToList();

                if (_version == null)
                {
                    // Validate install location
                    if (VersionsManager.Instance.FindVersionByPath(installPath) != null)
                    {
                        MessageBox.Show("Selected folder already contains engine installation.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }
                    if (!Path.IsPathRooted(installPath) || new DirectoryInfo(installPath).Parent == null)
                    {
                        MessageBox.Show("Selected folder is invalid for engine installation.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }

                    // Install version
                    var version = _versions[_selectedIndex];
                    // Installs the release at the current selection with the chosen package
                    // indices.
                    VersionsManager.Instance.InstallVersion(version, installPath, selectedList);
                }
                else
                {
                    // Modify version
                    VersionsManager.Instance.ModifyVersion(_version, selectedList);
                }

                // Reached only after the install or modify call has been issued. The early returns
                // above keep the dialog open.
                _parent.CloseDialog();
            }
        }
        
        public static void Show(EngineVersion version, IWin32Window parentWindow)
        {
            // Get update versions list
            var versions = UpdateManager.Instance.Versions;
            if (version == null)
            {
                // Install mode (filter out versions that are installed already)
                var installedVersions = VersionsManager.Instance.Versions;
                var toInstall = new System.Collections.Generic.List<UpdateManager.VersionInfo>(versions.Length);
                for (int i = 0; i < versions.Length; i++)
                {
                    var v = versions[i];
                    // Keeps only the first of several entries for the same release. For example,
                    // with [A, A2, B], where A2 is the same release as A and B is installed, only
                    // A remains.
                    if (!toInstall.Any(x => v.IsEqualRelease(x)))
                    {
                        bool alreadyInstalled = false;
                        for (int j = 0; j < installedVersions.Count; j++)
                        {
                            var inst = installedVersions[j];
                            // Dev builds and installs without VersionInfo never count as
                            // installed, so their release is still offered.
                            if (!inst.IsDevBuild && inst.VersionInfo != null && v.IsEqualRelease(inst.VersionInfo))
                            {
                                alreadyInstalled = true;
                                break;
                            }
                        }
                        if (!alreadyInstalled)
                            toInstall.Add(v);
                    }
                }
                if (toInstall.Count == 0)
                {
                    MessageBox.Show("You have all available engine versions already installed!", "All versions are installed", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                versions = toInstall.ToArray();
            }
            
            // The dialog is disposed once the modal ShowDialog returns.
            using var dlg = new EngineVersionDialog(version, versions);
            dlg.ShowDialog(parentWindow);
		}

        /// <summary>
        /// Embedded browser component.
        /// </summary>
        private ChromiumWebBrowser _browser;

        /// <summary>
        /// Init
        /// </summary>
        /// <param name="version">Optional. Version to edit. Set to null to install new one.</param>
        private EngineVersionDialog(EngineVersion version, UpdateManager.VersionInfo[] versions)
            : base(new Size(800, 480))
        {
            // The browser starts with an empty address. The wrapper is registered below before the
            // local page is loaded, so the object is bound before the page script runs.
            _browser = new ChromiumWebBrowser(string.Empty)
            {
                BrowserSettings = Tools.CreateBrowserSettings(),
                RequestHandler = new Browser.RequestHandler(),
                LifeSpanHandler = new Browser.LifeSpanHandler(),
                MenuHandler = new Browser.MenuHandler(),
                DragHandler = new Browser.DragHandler(),
            };
            _browser.Dock = DockStyle.Fill;
            Controls.Add(_browser);

            RegisterJsObject(_browser, "wrapper", new Wrapper(this, version, versions));
            _browser.Load(BrowserPage.GetLocalPageUrl("engine_version.html"));

            Name = "EngineVersionDialog";
            Text = version == null ? "Install Flax Editor" : "Modify Flax Editor";

            ResumeLayout(false);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // Fix browser loading just after showing the dialog
            _browser.Refresh();
        }

        protected override void OnClosed(EventArgs e)
        {
            // The page is unloaded first so it stops before the browser control is disposed.
            _browser.Load(string.Empty);
            _browser.Dispose();

            base.OnClosed(e);
        }

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        public void CloseDialog()
        {
            // May be called from the Wrapper off the UI thread. Hiding before closing removes the
            // window from view immediately.
            Tools.InvokeOnUiThreadIfRequired(this, () =>
            {
                Hide();
                Close();
            });
        }
    }
}
