using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using FlaxClient.Utilities;
using Microsoft.VisualBasic.FileIO;
using File = System.IO.File;
using Path = System.IO.Path;
using Directory = System.IO.Directory;
using SearchOption = System.IO.SearchOption;

namespace FlaxClient.Engine
{
    /// <summary>
    /// The engine projects utility.
    /// </summary>
    public sealed class ProjectsManager : FlaxModule
    {
        private static readonly ProjectsManager _instance = new ProjectsManager();

        public static ProjectsManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The projects list.
        /// </summary>
        public List<Project> Projects = new List<Project>(16);

        /// <summary>
        /// Occurs when project gets added.
        /// </summary>
        public event Action<Project> ProjectAdded;

        /// <summary>
        /// Occurs when project gets removed.
        /// </summary>
        public event Action<Project> ProjectRemoved;

        /// <summary>
        /// Occurs when anything with projects gets changed.
        /// </summary>
        public event Action ProjectsChanged;

        private bool _isReady;

        private static string CacheFilePath = Path.Combine(Constants.CacheFolderPath, "Projects.txt");
        private static string CacheDefaultProjectsFolderFilePath = Path.Combine(Constants.CacheFolderPath, "NewProjectsFolder.txt");

        /// <summary>
        /// Gets the path to the default directory to open/create projects from.
        /// </summary>
        public string DefaultProjectFolder
        {
            // Falls back to Constants.DefaultProjectsPath when the cache file is missing,
            // unreadable, or names a folder that no longer exists. Trim drops a trailing newline
            // around the stored path.
            get
            {
                string path = Constants.DefaultProjectsPath;

                // Use cached path used during the recent project creation, if still exists
                try
                {
                    if (File.Exists(CacheDefaultProjectsFolderFilePath))
                    {
                        string cachedPath = File.ReadAllText(CacheDefaultProjectsFolderFilePath).Trim();
                        if (Directory.Exists(cachedPath))
                        {
                            path = cachedPath;
                        }
                    }
                }
                catch
                {
                    // Ignore errors
                }

                return path;
            }
        }

        /// <summary>
        /// Check if given project has been already added to the manager and if not, then tries to add it
        /// </summary>
        /// <param name="rootFolderPath">Project root folder.</param>
        /// <returns>Null is project cannot be added.</returns>
        public Project CheckProject(string rootFolderPath)
        {
            var project = FindProjectInFolder(rootFolderPath);
            if (project != null)
                return project;
            project = Project.Load(rootFolderPath);
            if (project != null)
            {
                Projects.Add(project);

                // While the registry loads, _isReady is false, so each line does not re-sort,
                // raise events or rewrite the cache file. LoadRegistry sorts once at the end.
                if (_isReady)
                {
                    // Sort
                    Projects.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.Ordinal));

                    ProjectAdded?.Invoke(project);
                    ProjectsChanged?.Invoke();

                    SaveRegistry();
                }
            }
            else
            {
                // Folders that fail to load are only logged and never kept, so the next
                // SaveRegistry drops them from the cache.
                Logger.Instance.Write("Invalid project in " + rootFolderPath);
            }
            return project;
        }

        /// <summary>
        /// Finds the project in a given root folder.
        /// </summary>
        /// <param name="rootFolderPath">The project root folder.</param>
        /// <returns>The project or null if not found.</returns>
        public Project FindProjectInFolder(string rootFolderPath)
        {
            for (int i = 0; i < Projects.Count; i++)
            {
                // Paths are compared exactly, so "C:\A" and "C:\A\", or different casing, become
                // separate entries.
                if (Projects[i].RootFolder == rootFolderPath)
                    return Projects[i];
            }
            return null;
        }

        /// <summary>
        /// Load projects list from the cache file manager
        /// </summary>
        public void LoadRegistry()
        {
            // Load cached projects
            if (!File.Exists(CacheFilePath))
                return;

            // One project root folder per line in UTF-16, the same encoding SaveRegistry writes
            // with.
            var lines = File.ReadAllLines(CacheFilePath, Encoding.Unicode);
            for (int i = 0; i < lines.Length; i++)
            {
                CheckProject(lines[i]);
            }
            Projects.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.Ordinal));
        }

        /// <summary>
        /// save projects list to the cache file
        /// </summary>
        public void SaveRegistry()
        {
            // Create array of project locations to save
            var paths = new string[Projects.Count];
            // Rewrites the whole file in the current list order. An empty list leaves an empty
            // cache file.
            for (int i = 0; i < Projects.Count; i++)
            {
                paths[i] = Projects[i].RootFolder;
            }

            // Save all paths to the file
            File.WriteAllLines(CacheFilePath, paths, Encoding.Unicode);
        }

        /// <summary>
        /// Removes the project from projects list. Keeps project source.
        /// </summary>
        /// <param name="project">The project to unlink.</param>
        public void UnlinkProject(Project project)
        {
            if (project == null)
                throw new ArgumentNullException();
            if (!Projects.Contains(project))
                throw new ArgumentException();

            Logger.Instance.Write("Unlinking project " + project.RootFolder);

            // Removed before the events fire, so handlers see the list without the project.
            Projects.Remove(project);

            ProjectRemoved?.Invoke(project);
            ProjectsChanged?.Invoke();

            Logger.Instance.Write("Project removed!");

            SaveRegistry();
        }

        /// <summary>
        /// Removes the project from projects list and deletes the project.
        /// </summary>
        /// <param name="project">The project to unlink.</param>
        public void DeleteProject(Project project)
        {
            if (project == null)
                throw new ArgumentNullException();
            if (!Projects.Contains(project))
                throw new ArgumentException();

            // Cancel leaves the project listed and its files untouched.
            if (MessageBox.Show(Client.Instance.MainWindow, string.Format("Delete project {0}? This action cannot be undone.", project.Name), "Delete project?", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                return;

            Logger.Instance.Write("Deleting project " + project.RootFolder);

            // Release
            var path = project.RootFolder;
            // RootFolder is read before unlinking. The project leaves the list before its folder
            // is deleted, so it stays unlisted even if the deletion fails.
            UnlinkProject(project);

            // Delete project source
            if ( Directory.Exists(path) )
            {
                // Send folder to the Recycle Bin
                try
                {
                    // With UICancelOption.ThrowException, cancelling the shell dialog throws,
                    // lands in the catch below and is reported as a failure.
                    FileSystem.DeleteDirectory(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin, UICancelOption.ThrowException);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Write(ex, "Failed to delete a project directory.");
                    MessageBox.Show("Failed to delete the project folder.");
                }
            }

            Logger.Instance.Write("Project deleted!");
        }

        /// <summary>
        /// Shows <see cref="NewProjectDialog"/> to create a new project. Use this to support previous templates project selection (eg. if selected one is deleted).
        /// </summary>
        /// <param name="selected">The template to select (optional).</param>
        public void NewProject(Package selected = null)
        {
            var dialog = new NewProjectDialog(selected);
            dialog.ShowDialog(Client.Instance.MainWindow);
        }

        /// <summary>
        /// Creates a new project from the given template package.
        /// </summary>
        /// <param name="template">The template (see <see cref="PackagesManager.ProjectTemplates"/>).</param>
        /// <param name="name">The project name.</param>
        /// <param name="path">The path to the project root folder.</param>
        /// <returns>The created project or null if cannot.</returns>
        public Project CreateProject(Package template, string name, string path)
        {
            // Returns null with no side effects when the template, name or path is missing.
            if (template == null || string.IsNullOrEmpty(name) || string.IsNullOrEmpty(path))
                return null;

            try
            {
                // Remembers the parent folder so DefaultProjectFolder offers it next time; for
                // C:\Games\MyGame that is C:\Games. A failed write does not stop creation.
                File.WriteAllText(CacheDefaultProjectsFolderFilePath, Path.GetDirectoryName(path));
            }
            catch
            {
                // Ignore errors
            }

            // Exceptions from extraction are not caught here; they reach the caller after the
            // folder cache was written.
            Logger.Instance.Write("Creating project " + name + " in " + path + " from " + template);

            // Extract project files
            template.Extract(path);

            // Load project file
            var project = Project.Create(path, name);

            Projects.Add(project);

            // Unlike CheckProject, handlers here run before the list is re-sorted.
            ProjectAdded?.Invoke(project);
            ProjectsChanged?.Invoke();

            Projects.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.Ordinal));

            Logger.Instance.Write("Project created!");

            SaveRegistry();

            // Return project
            return project;
        }

        public override void OnStart()
        {
            LoadRegistry();

            // Set only after the initial load, so later CheckProject calls sort, notify and save.
            _isReady = true;
        }

        public override void OnExit()
        {
            // Cleared first, so project checks made during shutdown no longer raise events or save
            // on their own.
            _isReady = false;
            SaveRegistry();
        }
    }
}
