/*
 * Tab listing the user's projects from the local projects.html. Page script uses the 'projects'
 * Wrapper to read per-index data from ProjectsManager.Instance.Projects and to call actions, most
 * of which are passed to the UI thread. A private drag handler lets through only drags that carry
 * a valid .flaxproj, and OnAddressChanged catches the navigation to that file. The page reloads
 * when the project list changes or a user logs in or out.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CefSharp;
using FlaxClient.Engine;
using System.IO;
using FlaxClient.Utilities;

namespace FlaxClient.UI
{
    internal sealed class ProjectsPage : BrowserPage
    {
        public ProjectsPage(MainWindow mainWindow) : base(mainWindow)
        {
            Text = "Projects";
            ProjectsManager.Instance.ProjectsChanged += ReloadPage;

            RegisterJsObject("projects", new Wrapper(this));

            // Here DragHandler resolves to the nested class below, which replaces the handler the
            // base constructor installed.
            _browser.DragHandler = new DragHandler();

            OpenPage(GetLocalPageUrl("projects.html"));

            _browser.AddressChanged += OnAddressChanged;
            UserManager.Instance.UserLogin += ReloadPage;
            UserManager.Instance.UserLogout += ReloadPage;
        }

        /// <summary>
        /// A navigation to a local .flaxproj sends the page back to projects.html and passes the
        /// project's folder to CheckProject. The extension match ignores case, as the drag handler's does.
        /// </summary>
        private void OnAddressChanged(object sender, AddressChangedEventArgs e)
        {
            Uri uri = new Uri(e.Address);
            if (uri.IsFile && uri.LocalPath.EndsWith(".flaxproj", StringComparison.OrdinalIgnoreCase))
            {
                // Loading the list page again leaves the file view; CheckProject's return value is
                // not used here.
                OpenPage(GetLocalPageUrl("projects.html"));
                ProjectsManager.Instance.CheckProject(Path.GetDirectoryName(uri.LocalPath));
            }
        }

        /// <summary>
        /// Decides, when a drag enters the browser, whether a drop may happen.
        /// </summary>
        private class DragHandler : IDragHandler
        {
            public bool OnDragEnter(IWebBrowser browserControl, IBrowser browser, IDragData dragData, CefSharp.Enums.DragOperationsMask mask)
            {
                // Starts as cancelled and flips only when some dragged .flaxproj passes
                // CheckProject, so a null or non-file drag is always refused.
                bool cancel = true;
                if (dragData != null && dragData.IsFile)
                {
                    // FileName and FileNames are both checked, so the same file may go through
                    // CheckProject twice; one valid project among several files is enough to allow
                    // the drop.
                    if (dragData.FileName.EndsWith(".flaxproj", StringComparison.OrdinalIgnoreCase))
                    {
                        if (ProjectsManager.Instance.CheckProject(Path.GetDirectoryName(dragData.FileName)) != null)
                            cancel = false;
                    }

                    foreach (var s in dragData.FileNames)
                    {
                        if (s.EndsWith(".flaxproj", StringComparison.OrdinalIgnoreCase))
                        {
                            if (ProjectsManager.Instance.CheckProject(Path.GetDirectoryName(s)) != null)
                                cancel = false;
                        }
                    }
                }
                return cancel; // true to cancel, else false
            }

            public void OnDraggableRegionsChanged(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IList<DraggableRegion> regions)
            {
            }
        }

        /// <summary>
        /// Object bound to page script; each index refers to ProjectsManager.Instance.Projects at
        /// the moment of the call.
        /// </summary>
        public class Wrapper
        {
            private ProjectsPage _parent;

            public Wrapper(ProjectsPage parent)
            {
                _parent = parent;
            }

            public bool HasSamples => Samples.HasSamples;

            public int Count => ProjectsManager.Instance.Projects.Count;

            public string GetName(int index)
            {
                return ProjectsManager.Instance.Projects[index].Name;
            }

            public string GetLastOpenedVersion(int index)
            {
                // ToString(2) keeps the major and minor parts, so version 1.5.3 shows as '1.5';
                // with no recorded version the text is '..'.
                return ProjectsManager.Instance.Projects[index].LastOpenedVersion?.ToString(2) ?? "..";
            }

            public string GetIcon(int index)
            {
                return ProjectsManager.Instance.Projects[index].IconFilePath.Replace('\\', '/');
            }

            public string GetOptions(int index)
            {
                var project = ProjectsManager.Instance.Projects[index];
                var result = string.Empty;

                // Each link's onclick calls the camel-cased script name of a Wrapper method with
                // this index; the last-version entry is a plain label with no handler.
                result += $"<a class=\"noselect\" onclick=\"projects.onClick({index.ToString()})\">Open</a>";
                result += $"<a class=\"noselect\" onclick=\"projects.showInExplorer({index.ToString()})\">Show in Explorer</a>";
                result += $"<a class=\"noselect\" onclick=\"projects.unlink({index.ToString()})\">Unlink</a>";
                result += $"<a class=\"noselect\" onclick=\"projects.delete({index.ToString()})\">Delete</a>";
                if (project.LastOpenedVersion != null)
                    result += $"<a class=\"noselect\">Last Opened Version: {project.LastOpenedVersion?.ToString()}</a>";

                return result;
            }

            /// <summary>
            /// Runs on whatever thread script calls in on, unlike the actions below that go to the
            /// UI thread.
            /// </summary>
            public void OnClick(int index)
            {
                ProjectsManager.Instance.Projects[index].Open();
            }

            public void ShowInExplorer(int index)
            {
                System.Diagnostics.Process.Start(ProjectsManager.Instance.Projects[index].RootFolder);
            }

            public void Unlink(int index)
            {
                var project = ProjectsManager.Instance.Projects[index];
                // The project is looked up before the call moves to the UI thread, so the index is
                // matched against the list as it stood when script called.
                Tools.InvokeOnUiThreadIfRequired(_parent, ProjectsManager.Instance.UnlinkProject, project);
            }

            public void Delete(int index)
            {
                var project = ProjectsManager.Instance.Projects[index];
                Tools.InvokeOnUiThreadIfRequired(_parent, ProjectsManager.Instance.DeleteProject, project);
            }

            public void GetSamples()
            {
                Tools.InvokeOnUiThreadIfRequired(_parent, GetSamplesSafe);
            }

            public void AddProject()
            {
                Tools.InvokeOnUiThreadIfRequired(_parent, AddProjectSafe);
            }

            public void NewProject()
            {
                Tools.InvokeOnUiThreadIfRequired(_parent, NewProjectSafe);
            }

            private void GetSamplesSafe()
            {
                Samples.Get();
            }

            private void NewProjectSafe()
            {
                ProjectsManager.Instance.NewProject(null);
            }

            /// <summary>
            /// Rejects a folder already in the list before checking it. CheckProject returning null
            /// means the folder holds no valid project; a non-null result shows no message.
            /// </summary>
            private void AddProjectSafe()
            {
                using var dialog = new System.Windows.Forms.OpenFileDialog();
                dialog.Title = "Select Flax project to add";
                dialog.Multiselect = false;
                dialog.CheckFileExists = true;
                dialog.InitialDirectory = ProjectsManager.Instance.DefaultProjectFolder;
                dialog.Filter = "Project files (*.flaxproj)|*.flaxproj|All files (*.*)|*.*";
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var folder = Path.GetDirectoryName(dialog.FileName);

                    if (ProjectsManager.Instance.FindProjectInFolder(folder) != null)
                    {
                        MessageBox.Show("Project in selected folder has been already added.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }

                    var project = ProjectsManager.Instance.CheckProject(folder);
                    if (project == null)
                    {
                        MessageBox.Show("Selected directory contains no valid project.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        }
    }
}
