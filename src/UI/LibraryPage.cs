/*
 * Tab listing library packages from the local library.html. Page script reads the list through the
 * 'packages' Wrapper: first Count, then per-index values from PackagesManager.Instance.Packages.
 * Actions that show UI or change projects are passed to the UI thread. The page reloads when
 * packages change or a user logs in or out.
 */
using System;
using CefSharp;
using FlaxClient.Engine;
using FlaxClient.Utilities;

namespace FlaxClient.UI
{
    internal sealed class LibraryPage : BrowserPage
    {
        public LibraryPage(MainWindow mainWindow) : base(mainWindow)
        {
            Text = "Library";
            // ReloadPage returns early until the browser is initialized, so events raised before
            // then do nothing.
            PackagesManager.Instance.PackagesChanged += ReloadPage;

            RegisterJsObject("packages", new Wrapper(this));

            OpenPage(GetLocalPageUrl("library.html"));

            UserManager.Instance.UserLogin += ReloadPage;
            UserManager.Instance.UserLogout += ReloadPage;
        }

        /// <summary>
        /// Object bound to page script; every index refers to PackagesManager.Instance.Packages as
        /// it stands at the moment of each call.
        /// </summary>
        public class Wrapper
        {
            private LibraryPage _parent;

            public Wrapper(LibraryPage parent)
            {
                _parent = parent;
            }

            public int Count => PackagesManager.Instance.Packages.Count;

            public string GetName(int index)
            {
                return PackagesManager.Instance.Packages[index].Name;
            }

            public string GetIcon(int index)
            {
                // Backslashes become forward slashes so the path works inside the page's markup.
                return PackagesManager.Instance.Packages[index].IconTempPath.Replace('\\', '/');
            }

            public string GetOptions(int index)
            {
                var package = PackagesManager.Instance.Packages[index];
                var result = string.Empty;

                // Project templates get a Create Project link and every other type an Add To
                // Project link; each onclick carries the index back to the matching Wrapper
                // method.
                switch (package.Type)
                {
                    case PackageType.ProjectTemplate:
                        result += $"<a class=\"noselect\" onclick=\"packages.onCreateProject({index.ToString()})\">Create Project</a>";
                        break;
                    default:
                        result += $"<a class=\"noselect\" onclick=\"packages.onAddToProject({index.ToString()})\">Add To Project</a>";
                        break;
                }

                return result;
            }

            public string GetTooltipText(int index)
            {
                return $"Location: {PackagesManager.Instance.Packages[index].FilePath}";
            }

            public void OnClick(int index)
            {

            }

            public void OnCreateProject(int index)
            {
                // Script may call in from a non-UI thread; the work runs on the parent page's UI
                // thread.
                Tools.InvokeOnUiThreadIfRequired(_parent, OnCreateProjectSafe, index);
            }

            public void OnCreateProjectSafe(int index)
            {
                var package = PackagesManager.Instance.Packages[index];
                ProjectsManager.Instance.NewProject(package);
            }

            public void OnAddToProject(int index)
            {
                Tools.InvokeOnUiThreadIfRequired(_parent, OnAddToProjectSafe, index);
            }

            private void OnAddToProjectSafe(int index)
            {
                var package = PackagesManager.Instance.Packages[index];
                // The dialog is disposed when the method returns. On OK the package is extracted
                // into the folder that holds the chosen project file; on cancel nothing happens.
                using var dialog = new System.Windows.Forms.OpenFileDialog();
                dialog.Title = "Select Flax project to add " + package.Name + " to";
                dialog.Multiselect = false;
                dialog.CheckFileExists = true;
                dialog.InitialDirectory = ProjectsManager.Instance.DefaultProjectFolder;
                dialog.Filter = "Project files (*.flaxproj)|*.flaxproj|All files (*.*)|*.*";
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    package.Extract(System.IO.Path.GetDirectoryName(dialog.FileName));
                }
            }

            public void OnRemoveLocalCache(int index)
            {

            }
        }
    }
}
