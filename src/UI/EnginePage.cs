/*
 * Engine versions page that renders a local HTML view of the installed versions. The view calls
 * back into a Wrapper object registered as "versions", which reads VersionsManager.Instance live
 * on every call. Version-list, current-version and update-info events reload the page and repaint
 * the side menu. Login and logout events only reload the page, since access to engine actions
 * depends on login state.
 */
using FlaxClient.Engine;
using System;
using System.Diagnostics;
using System.Windows.Forms;
using FlaxClient.Utilities;
using Control = System.Windows.Forms.Control;

namespace FlaxClient.UI
{
    /// <summary>
    /// User engine versions manager page.
    /// </summary>
    /// <seealso cref="System.Windows.Forms.UserControl" />
    internal sealed class EnginePage : BrowserPage
    {
        /// <summary>
        /// Engine actions are allowed either when login is not required for downloads or when a
        /// user is logged in.
        /// </summary>
        public static bool CanAccessEngine => !Constants.LoginRequiredForDownload || UserManager.Instance.IsLoggedIn;

        /// <inheritdoc />
        public override bool HasNotification
        {
            // Drives the menu's notification icon. It is true for a new engine version or any
            // installed version with an update, but only when CanAccessEngine holds; otherwise it
            // is always false.
            get
            {
                if (CanAccessEngine)
                {
                    if (VersionsManager.Instance.IsNewEngineVersionAvailable)
                        return true;
                    var versions = VersionsManager.Instance.Versions;
                    for (int i = 0; i < versions.Count; i++)
                    {
                        if (versions[i].HasUpdate)
                            return true;
                    }
                }
                return false;
            }
        }

        public EnginePage(MainWindow mainWindow) : base(mainWindow)
        {
            Text = "Engine";

            // RefreshMenu is called alongside the reload so the menu's HasNotification icon
            // reflects the new version state.
            VersionsManager.Instance.VersionsChanged += RefreshPageAndMenu;
            VersionsManager.Instance.CurrentVersionChanged += RefreshPageAndMenu;
            VersionsManager.Instance.VersionsUpdateInfoChanged += RefreshPageAndMenu;

            // Registered before the page opens so the page's script can reach it. The generated
            // HTML calls its methods in camel case, e.g. SetDefault as versions.setDefault.
            RegisterJsObject("versions", new Wrapper(this));
            OpenPage(GetLocalPageUrl("versions.html"));

            UserManager.Instance.UserLogin += ReloadPage;
            UserManager.Instance.UserLogout += ReloadPage;
        }

        private void RefreshPageAndMenu()
        {
            ReloadPage();
            RefreshMenu();
        }

        /// <summary>
        /// Bridge object called from the page script. Index arguments refer to positions in
        /// VersionsManager.Instance.Versions at call time and are not range-checked here.
        /// </summary>
        public class Wrapper
        {
            private EnginePage _parent;

            public Wrapper(EnginePage parent)
            {
                _parent = parent;
            }

            public bool IsNewEngineVersionAvailable => VersionsManager.Instance.IsNewEngineVersionAvailable;

            public int Count => VersionsManager.Instance.Versions.Count;

            public int DefaultIndex => VersionsManager.Instance.Versions.IndexOf(VersionsManager.Instance.CurrentVersion);

            public string[] Names
            {
                get
                {
                    var versions = VersionsManager.Instance.Versions;
                    var names = new string[versions.Count];
                    for (int i = 0; i < versions.Count; i++)
                    {
                        names[i] = versions[i].Name;
                    }
                    return names;
                }
            }

            public bool HasUpdate(int index)
            {
                var version = VersionsManager.Instance.Versions[index];
                // Updates are hidden when the engine can't be accessed, matching the check in
                // GetOptions.
                return CanAccessEngine && version.HasUpdate;
            }

            public string GetOptions(int index)
            {
                var version = VersionsManager.Instance.Versions[index];

                // Builds the option links for one version. Take an accessible, non-default version
                // with an update and VersionInfo set: the result is Update, Set as default, Show
                // in Explorer, Release notes, Edit startup args, Manage packages, Uninstall.
                string html = string.Empty;
                bool canAccessEngine = CanAccessEngine;
                if (canAccessEngine && version.HasUpdate)
                    html += $"<a class=\"noselect\" style=\"color: #e8f6ff; font-weight: 700;\" onclick=\"versions.update({index})\">Update</a>";
                if (VersionsManager.Instance.CurrentVersion != version)
                    html += $"<a class=\"noselect\" onclick=\"versions.setDefault({index})\">Set as default</a>";
                html += $"<a class=\"noselect\" onclick=\"versions.showInExplorer({index})\">Show in Explorer</a>";
                
                html += $"<a class=\"noselect\" onclick=\"versions.showReleaseNotes({index})\">Release notes</a>";
                html += $"<a class=\"noselect\" onclick=\"versions.editStartupArgs({index})\">Edit startup args</a>";
                if (canAccessEngine && version.VersionInfo != null)
                    html += $"<a class=\"noselect\" onclick=\"versions.managePackages({index})\">Manage packages</a>";
                html += $"<a class=\"noselect\" onclick=\"versions.uninstall({index})\">Uninstall</a>";
                return html;
            }

            public void AddVersion()
            {
                // State-changing actions go through Tools.InvokeOnUiThreadIfRequired with the
                // page. The two Process.Start actions below run directly on the calling thread.
                Tools.InvokeOnUiThreadIfRequired(_parent, VersionsManager.Instance.AddVersion);
            }

            public void Update(int index)
            {
                // The version is looked up before the delegate is queued, so the delegate acts on
                // that object even if the list changes first.
                var version = VersionsManager.Instance.Versions[index];
                Tools.InvokeOnUiThreadIfRequired(_parent, version.Update);
            }

            public void SetDefault(int index)
            {
                var version = VersionsManager.Instance.Versions[index];
                Tools.InvokeOnUiThreadIfRequired(_parent, () =>
                {
                    VersionsManager.Instance.CurrentVersion = version;
                });
            }

            public void ShowInExplorer(int index)
            {
                var version = VersionsManager.Instance.Versions[index];
                // Process.Start with a folder path or URL relies on shell execution to open it.
                Process.Start(version.RootFolder);
            }

            public void ShowReleaseNotes(int index)
            {
                var version = VersionsManager.Instance.Versions[index];
                Process.Start(version.ReleaseNotesUrl);
            }

            public void EditStartupArgs(int index)
            {
                var version = VersionsManager.Instance.Versions[index];
                Tools.InvokeOnUiThreadIfRequired(_parent, () =>
                {
                    version.EditStartupArgs();
                });
            }

            public void ManagePackages(int index)
            {
                var version = VersionsManager.Instance.Versions[index];
                Tools.InvokeOnUiThreadIfRequired(_parent, () =>
                {
                    version.ManagePackages();
                });
            }

            public void Uninstall(int index)
            {
                var version = VersionsManager.Instance.Versions[index];
                Tools.InvokeOnUiThreadIfRequired(_parent, () =>
                {
                    version.Uninstall();
                });
            }
        }
    }
}
