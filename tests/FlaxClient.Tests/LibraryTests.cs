/*
 * Drives the launcher's Library page through the object the page binds for its script under
 * "packages", in the launcher that the "Launcher" collection shares. Tests write a package zip
 * into the cache's Packages folder and have PackagesManager rescan it on the UI thread. They then
 * check what the wrapper reports by package index, and call its create-project and add-to-project
 * handlers while WithDialogs answers the windows these open.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using FlaxClient.Engine;
using FlaxClient.UI;
using Xunit;

namespace FlaxClient.Tests
{
    /// <summary>
    /// The Library page, as its view's script calls it.
    /// </summary>
    [Collection("Launcher")]
    public class LibraryTests
    {
        private readonly LauncherFixture _launcher;

        public LibraryTests(LauncherFixture launcher)
        {
            _launcher = launcher;
        }

        /// <summary>
        /// Looks up the page on the UI thread on each use, then takes the bound wrapper from the
        /// page's browser by reflection.
        /// </summary>
        private LibraryPage.Wrapper Packages => LauncherFixture.Bound<LibraryPage.Wrapper>(_launcher.UI(() => _launcher.Window.GetPage<LibraryPage>()), "packages");

        /// <summary>
        /// Writes a package: meta.xml, icon.png and the given entries (name, text).
        /// </summary>
        internal static string MakePackage(string path, string name, string type, params string[] entries)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // Entries alternate name and text, so callers pass pairs: one extra pair gives six
                // items, which are meta.xml with its XML, icon.png holding the text "png", and
                // then the caller's entry.
                var files = new[] { "meta.xml", $"<Meta><Name>{name}</Name><Type>{type}</Type><Author>Tests</Author><Description>{name} package</Description></Meta>", "icon.png", "png" }.Concat(entries).ToArray();
                for (int i = 0; i < files.Length; i += 2)
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(files[i]).Open()))
                        writer.Write(files[i + 1]);
                }
            }
            return path;
        }

        /// <summary>
        /// A downloaded content package, found as the launcher finds the downloaded ones at start.
        /// </summary>
        private int AddDownloaded()
        {
            var folder = Path.Combine(Constants.CacheFolderPath, "Packages");
            var path = Path.Combine(folder, "Props.flaxpackage");
            // The zip is written only once, so later calls reuse it; the rescan lets the manager
            // list it, and FindIndex gives -1 if the manager does not list that path.
            if (!File.Exists(path))
                MakePackage(path, "Props", "Content", "Content/Props.txt", "props");
            _launcher.UI(() => PackagesManager.Instance.SearchForPackages(folder));
            return PackagesManager.Instance.Packages.FindIndex(x => x.FilePath == path);
        }

        [Fact]
        public void LibraryListsStartupAndDownloadedPackagesWithTheirActions()
        {
            var props = AddDownloaded();
            var template = PackagesManager.Instance.Packages.FindIndex(x => x.Name == "Blank Project");
            var names = Enumerable.Range(0, Packages.Count).Select(Packages.GetName).ToArray();
            Assert.Contains("Blank Project", names);
            Assert.Contains("Props", names);
            Assert.Equal(PackageType.ProjectTemplate, PackagesManager.Instance.Packages[template].Type);
            Assert.Equal(PackageType.Unknown, PackagesManager.Instance.Packages[props].Type);
            // Each option is expected to carry a script call with the package's own index in
            // Packages, e.g. template 3 gives packages.onCreateProject(3).
            Assert.Contains($"packages.onCreateProject({template})", Packages.GetOptions(template));
            Assert.Contains($"packages.onAddToProject({props})", Packages.GetOptions(props));
            Assert.EndsWith(Path.Combine("StartupContent", "BlankProject.flaxpackage"), Packages.GetTooltipText(template));
            Assert.True(File.Exists(Packages.GetIcon(props)));
        }

        [Fact]
        public void CreateProjectFromATemplatePreselectsIt()
        {
            var template = PackagesManager.Instance.Packages.FindIndex(x => x.Name == "Blank Project");
            int selected = -1;
            // Reads the new-project dialog's bound templates while it is still open, then closes
            // it; returning true tells WithDialogs that the window was handled.
            _launcher.WithDialogs(() => Packages.OnCreateProject(template), form =>
            {
                selected = LauncherFixture.Bound<NewProjectDialog.TemplatesWrapper>(form, "templates").InitialSelected;
                form.Close();
                return true;
            });
            // InitialSelected indexes ProjectTemplates, not Packages, so it is mapped back with
            // ElementAt and compared by reference.
            Assert.Same(PackagesManager.Instance.Packages[template], PackagesManager.Instance.ProjectTemplates.ElementAt(selected));
        }

        [Fact]
        public void AddToProjectExtractsThePackageIntoTheChosenProject()
        {
            var props = AddDownloaded();
            var project = ProjectsTests.MakeProject("WithProps");
            // The file dialog gets the .flaxproj path typed in and Open clicked; the package's
            // Content entry should land in the project, icon.png under Cache, and meta.xml
            // nowhere.
            _launcher.WithDialogs(() => Packages.OnAddToProject(props), Dialogs.OpenFile(Path.Combine(project, "WithProps.flaxproj")));
            Assert.Equal("props", File.ReadAllText(Path.Combine(project, "Content", "Props.txt")));
            Assert.True(File.Exists(Path.Combine(project, "Cache", "icon.png")));
            Assert.False(File.Exists(Path.Combine(project, "meta.xml")));
        }
    }
}
