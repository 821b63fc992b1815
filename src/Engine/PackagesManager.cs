/*
 * Keeps a single shared list of packages, filled when the module starts. OnStart scans the startup
 * content folder next to the executable and then the downloaded packages cache folder, recursing
 * into subfolders for package files. Each file is loaded once, keyed by its path, and
 * PackagesChanged fires for each package added. The list is sorted by name afterwards.
 * ProjectTemplates filters the list to template packages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FlaxClient.Utilities;

namespace FlaxClient.Engine
{
    /// <summary>
    /// The Flax content packages utility.
    /// </summary>
    public sealed class PackagesManager : FlaxModule
    {
        private static readonly PackagesManager _instance = new PackagesManager();

        public static PackagesManager Instance
        {
            get { return _instance; }
        }

        private string CacheFilePath = Path.Combine(Constants.CacheFolderPath, "Packages.cache");

        private string DownloadedPackagesDirectory = Path.Combine(Constants.CacheFolderPath, "Packages");

        private string StartupContentDirectory = Path.Combine(Application.StartupPath, "StartupContent");

        public List<Package> Packages = new List<Package>(16);

        public event Action PackagesChanged;

        /// <summary>
        /// Evaluated lazily, so every enumeration reflects the list's current contents.
        /// </summary>
        public IEnumerable<Package> ProjectTemplates
        {
            get { return Packages.Where(e => e.Type == PackageType.ProjectTemplate); }
        }

        public void LoadRegistry()
        {
            var cacheExists = File.Exists(CacheFilePath);
        }

        public void SaveRegistry()
        {
        }

        /// <summary>
        /// A missing folder is ignored. A package that fails to load is logged and skipped, so one
        /// broken file does not stop the scan.
        /// </summary>
        public void SearchForPackages(string directory)
        {
            if (!Directory.Exists(directory))
                return;

            var packages = Directory.GetFiles(directory, "*" + Package.Extension, SearchOption.AllDirectories);
            foreach (var packagePath in packages)
            {
                // Deduplication compares exact path strings, so the same file reached through a
                // differently written path is loaded again.
                if (FindPackageByPath(packagePath) != null)
                    continue;

                try
                {
                    // Load new package
                    var package = Package.LoadPackage(packagePath);
                    if (package != null)
                    {
                        Packages.Add(package);
                        // The event is raised once per added package, not once per scan.
                        PackagesChanged?.Invoke();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Write("Cannot load package " + packagePath + ".\n" + ex.Message + "\n" + ex.StackTrace);
                    continue;
                }
            }
        }

        /// <summary>
        /// Returns the first case-sensitive match, or null.
        /// </summary>
        public Package FindPackageByName(string name)
        {
            for (int i = 0; i < Packages.Count; i++)
            {
                if (Packages[i].Name == name)
                    return Packages[i];
            }
            return null;
        }

        public Package FindPackageByPath(string path)
        {
            for (int i = 0; i < Packages.Count; i++)
            {
                if (Packages[i].FilePath == path)
                    return Packages[i];
            }
            return null;
        }

        public override void OnStart()
        {
            LoadRegistry();

            // Load all packages
            SearchForPackages(StartupContentDirectory);
            // Sorting happens only after both scans, so handlers of PackagesChanged see the list
            // in discovery order.
            SearchForPackages(DownloadedPackagesDirectory);

            // Sort package
            Packages.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.Ordinal));
        }

        public override void OnExit()
        {
            SaveRegistry();
        }
    }
}
