/*
 * Drives the Projects page and the New Project dialog through the objects they bind to their
 * browser scripts, so each call takes the same path as a click in the page. Calls that touch the
 * launcher's UI state go through _launcher.UI, and dialogs are answered by the handlers passed to
 * WithDialogs, which returns the texts the dialogs showed. Every test unlinks the projects it
 * registered, usually in a finally block, because ProjectsManager.Instance and its Projects.txt
 * are shared by all tests in the "Launcher" collection. MakeProject is also used by the other test
 * classes to get a project on disk that is not registered.
 */
using System;
using System.IO;
using System.Linq;
using CefSharp.WinForms;
using FlaxClient.Engine;
using FlaxClient.UI;
using Xunit;

namespace FlaxClient.Tests
{
    /// <summary>
    /// The Projects page and the New Project dialog, as their views' scripts call them.
    /// </summary>
    [Collection("Launcher")]
    public class ProjectsTests
    {
        private readonly LauncherFixture _launcher;

        public ProjectsTests(LauncherFixture launcher)
        {
            _launcher = launcher;
        }

        /// <summary>
        /// The page is looked up on the UI thread, because the window's pages belong to that
        /// thread.
        /// </summary>
        private ProjectsPage Page => _launcher.UI(() => _launcher.Window.GetPage<ProjectsPage>());

        /// <summary>
        /// The object the page exposes to its scripts under the name "projects"; calls on it use
        /// the index of a project in ProjectsManager.Instance.Projects.
        /// </summary>
        private ProjectsPage.Wrapper Projects => LauncherFixture.Bound<ProjectsPage.Wrapper>(Page, "projects");

        /// <summary>
        /// Makes a project folder with its .flaxproj (not added to the launcher).
        /// </summary>
        internal static string MakeProject(string name)
        {
            var folder = Path.Combine(Temp.Folder("projects"), name);
            Directory.CreateDirectory(folder);
            // The .flaxproj holds only a name and a version of "1.0", which is enough for
            // Project.Load to accept the folder.
            File.WriteAllText(Path.Combine(folder, name + ".flaxproj"), "{ \"Name\": \"" + name + "\", \"Version\": \"1.0\" }");
            return folder;
        }

        private static Project Find(string folder) => ProjectsManager.Instance.FindProjectInFolder(folder);

        /// <summary>
        /// Returns -1 when the folder is not registered, because Find then gives null.
        /// </summary>
        private static int IndexOf(string folder) => ProjectsManager.Instance.Projects.IndexOf(Find(folder));

        /// <summary>
        /// Folders that are not registered are skipped, so it is safe to call in finally blocks
        /// after a partial run.
        /// </summary>
        private void Unlink(params string[] folders)
        {
            foreach (var project in folders.Select(Find).Where(x => x != null))
                _launcher.UI(() => ProjectsManager.Instance.UnlinkProject(project));
        }

        [Fact]
        public void PageListsProjectsWithNameIconVersionAndOptionsIncludingOldOnes()
        {
            var folder = MakeProject("Listed");
            Directory.CreateDirectory(Path.Combine(folder, "Cache"));
            // A version cache file, which the launcher reads to show the version the project was
            // last opened with (checked as 1.5 and 1.5.6332 below).
            File.WriteAllBytes(Path.Combine(folder, "Cache", "version"), new byte[] { 1, 0, 0, 0, 5, 0, 0, 0, 0xBC, 0x18, 0, 0 });
            File.WriteAllBytes(Path.Combine(folder, "Cache", "icon.png"), new byte[] { 1 });
            var old = Path.Combine(Temp.Folder("projects"), "Old");
            Directory.CreateDirectory(old);
            // The old format uses Project.xml with an escaped script tag in the name, a comma
            // decimal in the spawn position and a minimum engine version given as a bare build
            // number.
            File.WriteAllText(Path.Combine(old, "Project.xml"), "<Project><Name>Old Game&lt;script&gt;alert(1)&lt;/script&gt;</Name><DefaultSceneSpawnPos><X>1,5</X><Y>2</Y><Z>3</Z></DefaultSceneSpawnPos><MinVersionSupported>6100</MinVersionSupported></Project>");
            try
            {
                // CheckProject registers a folder with a valid project and has to run on the UI
                // thread.
                _launcher.UI(() => ProjectsManager.Instance.CheckProject(folder));
                _launcher.UI(() => ProjectsManager.Instance.CheckProject(old));
                var index = IndexOf(folder);
                Assert.Equal("Listed", Projects.GetName(index));
                // Separators are normalised, because the launcher joins "Cache/icon.png" with a
                // forward slash.
                Assert.Equal(Path.Combine(folder, "Cache/icon.png"), Projects.GetIcon(index).Replace('\\', '/'));
                Assert.Equal("1.5", Projects.GetLastOpenedVersion(index));
                var options = Projects.GetOptions(index);
                foreach (var call in new[] { "onClick", "showInExplorer", "unlink", "delete" })
                    Assert.Contains($"projects.{call}({index})", options);
                Assert.Contains("Last Opened Version: 1.5.6332", options);

                var oldIndex = IndexOf(old);
                // The name shown in the page stops before the markup part of the stored name.
                Assert.Equal("Old Game", Projects.GetName(oldIndex));
                Assert.Equal("..", Projects.GetLastOpenedVersion(oldIndex));
                // The old project has no icon of its own, so the icon path points to a file that
                // exists elsewhere.
                Assert.True(File.Exists(Projects.GetIcon(oldIndex)));
                var info = Find(old).Info;
                // The comma in "1,5" is read as a decimal point.
                Assert.Equal(1.5f, info.DefaultSceneSpawn.Position.X);
                // The bare build number 6100 becomes version 0.0.6100, and the project version
                // defaults to 1.0.
                Assert.Equal(new Version(0, 0, 6100), info.MinEngineVersion);
                Assert.Equal(new Version(1, 0), info.Version);
            }
            finally
            {
                Unlink(folder, old);
            }
        }

        [Fact]
        public void NewProjectCreatesTheTemplateProjectAndRefusesBadNamesAndUsedFolders()
        {
            var parent = Temp.Folder("new");
            var path = Path.Combine(parent, "My Game");
            var defaultFolder = ProjectsManager.Instance.DefaultProjectFolder;
            string[] names = null;
            string defaultName = null, defaultPath = null;
            // The handler looks only at the New Project dialog: it reads the templates and
            // defaults, then queues two creations on the dialog's thread, so the handler returns
            // before they run.
            var said = _launcher.WithDialogs(() => Projects.NewProject(), form =>
            {
                if (!(form is NewProjectDialog))
                    return false;
                var templates = LauncherFixture.Bound<NewProjectDialog.TemplatesWrapper>(form, "templates");
                names = Enumerable.Range(0, templates.Count).Select(templates.GetName).ToArray();
                defaultName = templates.GetDefaultName();
                defaultPath = templates.GetDefaultPath();
                form.BeginInvoke(new Action(() =>
                {
                    // The slash makes this name invalid; its message box is the second dialog
                    // text, which Click("OK") dismisses before the valid creation runs.
                    templates.CreateProject(0, "Bad/Name", path);
                    templates.CreateProject(0, "My Game", path);
                }));
                return true;
            }, Dialogs.Click("OK"));
            try
            {
                Assert.Contains("Blank Project", names);
                Assert.Equal("MyProject", defaultName);
                Assert.Equal(Path.Combine(defaultFolder, "MyProject"), defaultPath);
                Assert.Contains("Given project name is invalid.", said[1]);
                var project = Find(path);
                Assert.NotNull(project);
                Assert.Equal("My Game", project.Name);
                Assert.True(File.Exists(Path.Combine(path, "My Game.flaxproj")));
                Assert.True(File.Exists(Path.Combine(path, "Cache", "icon.png")));
                // The template's meta.xml is not copied into the new project.
                Assert.False(File.Exists(Path.Combine(path, "meta.xml")));
                // Creating a project moves the default folder to the parent of the new project's
                // folder.
                Assert.Equal(parent, ProjectsManager.Instance.DefaultProjectFolder);

                said = _launcher.WithDialogs(() => Projects.NewProject(), form =>
                {
                    if (!(form is NewProjectDialog))
                        return false;
                    var templates = LauncherFixture.Bound<NewProjectDialog.TemplatesWrapper>(form, "templates");
                    form.BeginInvoke(new Action(() =>
                    {
                        // The folder already holds "My Game", so creation is refused; the dialog
                        // is then closed so that WithDialogs can return.
                        templates.CreateProject(0, "Other", path);
                        form.Close();
                    }));
                    return true;
                }, Dialogs.Click("OK"));
                Assert.Contains("Selected folder already contains a project.", said[1]);
            }
            finally
            {
                Unlink(path);
            }
        }

        [Fact]
        public void FolderChoiceIsSentToThePage()
        {
            var folder = Temp.Folder("choice");
            string[] scripts = null;
            _launcher.WithDialogs(() => Projects.NewProject(), form =>
            {
                if (!(form is NewProjectDialog))
                    return false;
                var templates = LauncherFixture.Bound<NewProjectDialog.TemplatesWrapper>(form, "templates");
                form.BeginInvoke(new Action(() =>
                {
                    // Choosing a folder makes the dialog's browser run exactly one script, which
                    // passes the folder to the page as a quoted string.
                    templates.SelectFolder(folder);
                    scripts = LauncherFixture.Browser(form).ExecutedScripts.ToArray();
                    form.Close();
                }));
                return true;
            }, Dialogs.Click("OK"));
            Assert.Equal($"onFolderSelected(\"{folder}\");", scripts.Single());
        }

        [Fact]
        public void AddProjectAddsTheChosenProjectAndSaysWhenItCannot()
        {
            var folder = MakeProject("Added");
            var empty = Temp.Folder("empty");
            File.WriteAllText(Path.Combine(empty, "notes.txt"), "no project here");
            try
            {
                // The open-file answer picks the .flaxproj; the project's folder is what gets
                // registered.
                _launcher.WithDialogs(() => Projects.AddProject(), Dialogs.OpenFile(Path.Combine(folder, "Added.flaxproj")));
                Assert.NotNull(Find(folder));

                // Adding the same file again shows a message instead of making a second entry.
                var said = _launcher.WithDialogs(() => Projects.AddProject(), Dialogs.OpenFile(Path.Combine(folder, "Added.flaxproj")), Dialogs.Click("OK"));
                Assert.Contains("Project in selected folder has been already added.", said[1]);

                // A folder with no project file shows a message and adds nothing.
                said = _launcher.WithDialogs(() => Projects.AddProject(), Dialogs.OpenFile(Path.Combine(empty, "notes.txt")), Dialogs.Click("OK"));
                Assert.Contains("Selected directory contains no valid project.", said[1]);
                Assert.Null(Find(empty));
            }
            finally
            {
                Unlink(folder);
            }
        }

        [Fact]
        public void DroppingAProjectFileAddsIt()
        {
            var folder = MakeProject("Dropped");
            var other = Temp.Folder("other");
            File.WriteAllText(Path.Combine(other, "image.png"), "x");
            var browser = LauncherFixture.Browser(Page);
            try
            {
                // OnDragEnter returns true to refuse the drag, so a non-project file is refused
                // here.
                bool refused = _launcher.UI(() => browser.DragHandler.OnDragEnter(browser, null, new ChromiumWebBrowser.DragData(new[] { Path.Combine(other, "image.png") }), CefSharp.Enums.DragOperationsMask.Copy));
                Assert.True(refused);

                var file = Path.Combine(folder, "Dropped.flaxproj");
                refused = _launcher.UI(() => browser.DragHandler.OnDragEnter(browser, null, new ChromiumWebBrowser.DragData(new[] { file }), CefSharp.Enums.DragOperationsMask.Copy));
                Assert.False(refused);
                // The project is unlinked again so that the load below has to add it for the
                // assertions to pass.
                Unlink(folder);

                // The drop opens the file in the page, which goes back to the list and adds the project
                _launcher.UI(() => browser.Load(new Uri(file).AbsoluteUri));
                Assert.NotNull(Find(folder));
                Assert.EndsWith("/html/projects.html", browser.Address);
            }
            finally
            {
                Unlink(folder);
            }
        }

        [Fact]
        public void UnlinkKeepsTheFilesAndDeleteRemovesThemAfterAsking()
        {
            var kept = MakeProject("Kept");
            var deleted = MakeProject("Deleted");
            _launcher.UI(() => ProjectsManager.Instance.CheckProject(kept));
            _launcher.UI(() => ProjectsManager.Instance.CheckProject(deleted));

            Projects.Unlink(IndexOf(kept));
            Assert.Null(Find(kept));
            Assert.True(Directory.Exists(kept));
            // Unlinking also rewrites Projects.txt in the cache folder without this folder.
            Assert.DoesNotContain(kept, File.ReadAllLines(Path.Combine(Constants.CacheFolderPath, "Projects.txt"), System.Text.Encoding.Unicode));

            // Delete asks first; answering Cancel leaves the project registered and its files on
            // disk.
            var said = _launcher.WithDialogs(() => Projects.Delete(IndexOf(deleted)), Dialogs.Click("Cancel"));
            Assert.Contains("Delete project Deleted?", said.Single());
            Assert.NotNull(Find(deleted));

            // Answering OK both unregisters the project and removes its folder.
            _launcher.WithDialogs(() => Projects.Delete(IndexOf(deleted)), Dialogs.Click("OK"));
            Assert.Null(Find(deleted));
            Assert.False(Directory.Exists(deleted));
        }

        [Fact]
        public void GetSamplesRegistersTheSevenSamples()
        {
            Assert.False(Projects.HasSamples);
            Projects.GetSamples();
            // The samples are downloaded by jobs, so the test waits until the jobs manager is idle
            // and every sample folder is registered.
            Wait.Until(() => !JobsManager.Instance.IsRunning && Samples.ProjectNames.All(x => Find(Path.Combine(Samples.InstallLocation, x)) != null), "the samples");
            Assert.True(Projects.HasSamples);
            foreach (var name in Samples.ProjectNames)
            {
                var project = Find(Path.Combine(Samples.InstallLocation, name));
                Assert.Equal(name, project.Name);
                // The expected icon path is written with a backslash, which is how the samples'
                // icons are recorded.
                Assert.Equal(Path.Combine(project.RootFolder, "Cache\\icon.png"), project.IconFilePath);
            }
            // The temporary download folder under the default projects path is removed after
            // installing.
            Assert.False(Directory.Exists(Path.Combine(Constants.DefaultProjectsPath, ".FlaxSamplesTmp")));
            Unlink(Samples.ProjectNames.Select(x => Path.Combine(Samples.InstallLocation, x)).ToArray());
        }
    }
}
