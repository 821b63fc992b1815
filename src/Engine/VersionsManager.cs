using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FlaxClient.Engine.Jobs;
using FlaxClient.Utilities;

namespace FlaxClient.Engine
{
    /// <summary>
    /// Engine versions manager tool.
    /// </summary>
    /// <seealso cref="FlaxClient.Engine.FlaxModule" />
    public sealed class VersionsManager : FlaxModule
    {
        /// <summary>
        /// The instance.
        /// </summary>
        private static readonly VersionsManager _instance = new VersionsManager();

        /// <summary>
        /// The versions cache file path.
        /// </summary>
        private readonly string _cacheFilePath;

        /// <summary>
        /// The data file path.
        /// </summary>
        private readonly string _dataFilePath;

        /// <summary>
        /// The current version.
        /// </summary>
        private EngineVersion _current;

        /// <summary>
        /// The is new engine available flag.
        /// </summary>
        private bool? _isNewEngineVersionAvailable;

        /// <summary>
        /// The registered versions.
        /// </summary>
        public List<EngineVersion> Versions = new List<EngineVersion>(16);

        /// <summary>
        /// Initializes a new instance of the <see cref="VersionsManager"/> class.
        /// </summary>
        public VersionsManager()
        {
            // Both registry files sit in the cache folder; Versions.txt holds the current index
            // and the engine roots, and VersionsData.txt holds optional per-engine settings.
            _cacheFilePath = Path.Combine(Constants.CacheFolderPath, "Versions.txt");
            _dataFilePath = Path.Combine(Constants.CacheFolderPath, "VersionsData.txt");
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static VersionsManager Instance => _instance;

        /// <summary>
        /// Occurs when registered versions are modified.
        /// </summary>
        public event Action VersionsChanged;

        /// <summary>
        /// Occurs when versions update info changed.
        /// </summary>
        public event Action VersionsUpdateInfoChanged;

        /// <summary>
        /// Gets or sets the current version.
        /// </summary>
        public EngineVersion CurrentVersion
        {
            get => _current;
            set
            {
                // Setting the same value again neither raises the event nor rewrites the registry
                // files.
                if (_current != value)
                {
                    _current = value;

                    CurrentVersionChanged?.Invoke();
                    // Every change of the current version is saved to disk at once, including a
                    // change to null.
                    SaveRegistry();
                }
            }
        }

        /// <summary>
        /// Gets the newest version.
        /// </summary>
        public EngineVersion NewestVersion => Versions.Count <= 0 ? null : Versions[0];

        /// <summary>
        /// Gets the newest non dev version.
        /// </summary>
        public EngineVersion NewestVersionNonDev => Versions.Count <= 0 ? null : Versions.Find(x => !x.IsDevBuild);

        /// <summary>
        /// Gets the newest dev version.
        /// </summary>
        public EngineVersion NewestVersionDev => Versions.Count <= 0 ? null : Versions.Find(x => x.IsDevBuild);

        /// <summary>
        /// Occurs when current version gets changed.
        /// </summary>
        public event Action CurrentVersionChanged;

        /// <summary>
        /// Gets a value indicating whether a new engine version (compatible with one on current update channel) is available.
        /// </summary>
        public bool IsNewEngineVersionAvailable
        {
            get
            {
                // The result is cached until OnVersionsChanged or OnVersionsUpdateInfoChanged
                // clears it, so the list and release info are compared only once per change.
                if (!_isNewEngineVersionAvailable.HasValue)
                {
                    var newestVersion = NewestVersionNonDev;
                    var newestAvailable = UpdateManager.Instance.NewestVersion;
                    // Only the newest non-dev local build is compared, so a newer release counts
                    // as available whenever no release build is installed, even if a dev build is.
                    _isNewEngineVersionAvailable = newestAvailable != null && (newestVersion == null || newestAvailable.GetVersion().CompareTo(newestVersion.Version) > 0);
                }

                return _isNewEngineVersionAvailable.Value;
            }
        }

        /// <summary>
        /// Checks the specified engine root folder path for a new version available to be registered.
        /// </summary>
        /// <param name="path">The root folder path.</param>
        /// <returns>Engine version or null if failed to check or register.</returns>
        public EngineVersion CheckNewEngineVersion(string path)
        {
            // Skip already added ones
            for (int i = 0; i < Versions.Count; i++)
            {
                // Paths are compared exactly and case-sensitively here, unlike FindVersionByPath,
                // so a path that differs only in case is treated as a new entry.
                if (Versions[i].RootFolder == path)
                {
                    // An engine already known is only re-checked; the update info is refreshed
                    // only when CheckVersion reports a change.
                    if (Versions[i].CheckVersion())
                        OnEngineVersionsUpdated();
                    return Versions[i];
                }
            }

            // Check if that engine exists to be linked with
            if (EngineVersion.IsValidInstallation(path))
            {
                var ver = new EngineVersion(path);
                Versions.Add(ver);
                // OnVersionsChanged re-sorts the list, so the new entry's index is not kept, and
                // it may pick this version as current if none is set.
                OnVersionsChanged();
                OnEngineVersionsUpdated();
                SaveRegistry();

                return ver;
            }

            Logger.Instance.Write("Invalid engine installation in " + path);
            return null;
        }

        /// <summary>
        /// Removes the specified engine version entry (won't remove from disk).
        /// </summary>
        /// <param name="version">The version.</param>
        public void UnlinkVersion(EngineVersion version)
        {
            // Both checks run before any dialog or disk work, so a bad argument never reaches the
            // user.
            if (version == null)
                throw new ArgumentNullException();
            if (Versions.Contains(version) == false)
                throw new ArgumentException();

            Logger.Instance.Write("Unlinking engine " + version.RootFolder);

            // Unlink if is current
            if (CurrentVersion == version)
                CurrentVersion = null;

            Versions.Remove(version);
            OnVersionsChanged();
            Logger.Instance.Write("Engine removed!");
            SaveRegistry();
        }

        /// <summary>
        /// Uninstalls the specified engine version (removes files from disk).
        /// </summary>
        /// <param name="version">The version.</param>
        public void UninstallVersion(EngineVersion version)
        {
            if (version == null)
                throw new ArgumentNullException();
            if (Versions.Contains(version) == false)
                throw new ArgumentException();

            // Check permission rights
            if (Tools.NeedAdminRights(version.RootFolder))
            {
                // The process restarts elevated and this call ends; the user has to start the
                // uninstall again in the new process.
                Logger.Instance.Write("Need admin rights to uninstall the engine");
                MessageBox.Show("To uninstall the engine you need to run the application as an administrator.", "Need admin rights", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Client.Instance.RequestExit();
                Tools.RunAsAdmin(Application.ExecutablePath);
                return;
            }

            // Confirm
            if (MessageBox.Show(Client.Instance.MainWindow, string.Format("Uninstall engine version {0}? This action cannot be undone.", version.Name), "Uninstall engine?", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                return;

            Logger.Instance.Write("Deleting engine " + version.Name);

            // The folder path is kept before unlinking, because the entry leaves the list before
            // the files are deleted.
            string targetFolder = version.RootFolder;

            // Unlink engine before removing
            UnlinkVersion(version);

            // Delete files
            if (Directory.Exists(targetFolder))
            {
                try
                {
                    Directory.Delete(targetFolder, true);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Write(ex, "Failed to delete engine directory.");
                    MessageBox.Show("Failed to delete the engine folder.");
                }
            }

            Logger.Instance.Write("Engine deleted!");
        }

        /// <summary>
        /// Updates the specified engine version.
        /// </summary>
        /// <param name="version">The version.</param>
        public void UpdateVersion(EngineVersion version)
        {
            if (version == null)
                throw new ArgumentNullException();
            // This returns quietly when there is no update or one is already queued, so a second
            // click never queues a second job chain.
            if (!version.HasUpdate || version.IsUpdating)
                return;

            // Check permission rights
            if (Tools.NeedAdminRights(version.RootFolder))
            {
                Logger.Instance.Write("Need admin rights to update the engine");
                MessageBox.Show("To update the engine you need to run the application as an administrator.", "Need admin rights", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Client.Instance.RequestExit();
                Tools.RunAsAdmin(Application.ExecutablePath);
                return;
            }

            // Get info
            var versionInfo = version.VersionInfo;
            Logger.Instance.Write("Updating engine version {0} ({1})", versionInfo.Name, versionInfo.Version);
            Logger.Instance.Write("Target path: {0}", version.RootFolder);

            var packagesCount = versionInfo.Packages.Length;

            var jobs = new List<Job>();

            // The whole root folder is deleted first, so every package is reinstalled from
            // scratch, including optional ones the user had added.
            jobs.Add(new DeleteFolderJob(version.RootFolder));

            for (int packageIndex = 0; packageIndex < packagesCount; packageIndex++)
            {
                var package = versionInfo.Packages[packageIndex];
                var packageFolder = Path.Combine(version.RootFolder, package.TargetPath);
                // wasInstalled is taken before the jobs run; jobs only queue here, so the folder
                // still exists while the list is built.
                var wasInstalled = package.Required || Directory.Exists(packageFolder);

                // Reinstall required and already installed packages
                if (package.Required || wasInstalled)
                {
                    // Download package
                    Logger.Instance.Write("Downloading package {0}", package.Name);
                    // Each package gets its own random temp file, so downloads in the same chain
                    // never overwrite each other.
                    var tmp = Path.Combine(Constants.TempFolderPath, Guid.NewGuid().ToString("N"));
                    jobs.Add(new DownloadJob(package.Url, tmp, package.Name, package.Size));

                    // Install package
                    jobs.Add(new ExtractZipJob(tmp, packageFolder, package.Name, true));

                    // Remove temporary file
                    jobs.Add(new DeleteFileJob(tmp));
                }
            }

            // Update project files for the build branch and commit
            if (!string.IsNullOrEmpty(versionInfo.Branch) || !string.IsNullOrEmpty(versionInfo.Commit))
            {
                jobs.Add(new PatchProjectJob(version.RootFolder, versionInfo.Branch, versionInfo.Commit));
            }

            // false keeps the current version as it is; the check re-reads the version from the
            // freshly written files.
            jobs.Add(new CheckEngineJob(version.RootFolder, false));

            // Job chain end
            jobs.Add(new UpdateEndJob(version));

            // The flag is set before the chain starts so that UpdateVersion exits early while the
            // jobs run.
            version.IsUpdating = true;
            JobsManager.Instance.RunSequence(jobs);
            Logger.Instance.Write("Done");
        }

        /// <summary>
        /// Shows the packages dialog for the specified engine version (or for a new installation if null).
        /// </summary>
        /// <param name="version">The version.</param>
        public void ManagePackages(EngineVersion version)
        {
            if (Constants.LoginRequiredForDownload && !UserManager.Instance.IsLoggedIn)
            {
                MessageBox.Show("In order to download, install or modify Flax Engine you need to login first.", "Please login");
                return;
            }

            // Check for updates
            if (UpdateManager.Instance.Versions.Length == 0)
            {
                MessageBox.Show("Failed to fetch the engine distribution info. Please check your network connection or contact with us via www.vendor-site.example/contact.", "No updates");
                return;
            }

            // Install
            EngineVersionDialog.Show(version, Client.Instance.MainWindow);
        }

        /// <summary>
        /// Installs the specified engine version.
        /// </summary>
        /// <param name="versionInfo">The version.</param>
        /// <param name="path">The output folder path.</param>
        /// <param name="packages">The list of modules to install (by index in version info packages list).</param>
        public void InstallVersion(UpdateManager.VersionInfo versionInfo, string path, List<int> packages)
        {
            // Check permission rights
            if (Tools.NeedAdminRights(path))
            {
                Logger.Instance.Write("Need admin rights to install the engine");
                MessageBox.Show("To install the engine you need to run the application as an administrator.", "Need admin rights", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Client.Instance.RequestExit();
                Tools.RunAsAdmin(Application.ExecutablePath);
                return;
            }

            Logger.Instance.Write("Installing engine version {0} ({1})", versionInfo.Name, versionInfo.Version);
            Logger.Instance.Write("Target path: {0}", path);

            var packagesCount = versionInfo.Packages.Length;

            var jobs = new List<Job>();

            for (int packageIndex = 0; packageIndex < packagesCount; packageIndex++)
            {
                var package = versionInfo.Packages[packageIndex];
                var packageFolder = Path.Combine(path, package.TargetPath);

                // Check if need to install it
                if (packages.Contains(packageIndex))
                {
                    // Download package
                    Logger.Instance.Write("Downloading package {0}", package.Name);
                    var tmp = Path.Combine(Constants.TempFolderPath, Guid.NewGuid().ToString("N"));
                    jobs.Add(new DownloadJob(package.Url, tmp, package.Name, package.Size));

                    // Install package
                    jobs.Add(new ExtractZipJob(tmp, packageFolder, package.Name, true));

                    // Remove temporary file
                    jobs.Add(new DeleteFileJob(tmp));
                }
            }

            // Update project files for the build branch and commit
            if (!string.IsNullOrEmpty(versionInfo.Branch) || !string.IsNullOrEmpty(versionInfo.Commit))
            {
                jobs.Add(new PatchProjectJob(path, versionInfo.Branch, versionInfo.Commit));
            }

            // true makes the new install the current version once the check finds it.
            jobs.Add(new CheckEngineJob(path, true));

            JobsManager.Instance.RunSequence(jobs);
            Logger.Instance.Write("Done");
        }

        /// <summary>
        /// Modifies the specified engine version packages.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="packages">The list of modules to install (by index in version info packages list).</param>
        public void ModifyVersion(EngineVersion version, List<int> packages)
        {
            // Check permission rights
            if (Tools.NeedAdminRights(version.RootFolder))
            {
                Logger.Instance.Write("Need admin rights to modify the engine");
                MessageBox.Show("To install the engine you need to run the application as an administrator.", "Need admin rights", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Client.Instance.RequestExit();
                Tools.RunAsAdmin(Application.ExecutablePath);
                return;
            }

            Logger.Instance.Write("Modifying engine version {0}", version.Name);

            var packagesCount = version.VersionInfo.Packages.Length;

            var jobs = new List<Job>();

            for (int packageIndex = 0; packageIndex < packagesCount; packageIndex++)
            {
                var package = version.VersionInfo.Packages[packageIndex];
                var packageFolder = Path.Combine(version.RootFolder, package.TargetPath);
                // Required packages always count as installed, so they are never deleted here and
                // never downloaded again.
                var wasInstalled = package.Required || Directory.Exists(packageFolder);

                // Check if need to install it
                if (packages.Contains(packageIndex) != wasInstalled)
                {
                    if (wasInstalled)
                    {
                        // Delete package
                        Logger.Instance.Write("Delete package {0}", package.Name);
                        jobs.Add(new DeleteFolderJob(packageFolder));
                    }
                    else
                    {
                        // Download package
                        Logger.Instance.Write("Downloading package {0}", package.Name);
                        var tmp = Path.Combine(Constants.TempFolderPath, Guid.NewGuid().ToString("N"));
                        jobs.Add(new DownloadJob(package.Url, tmp, package.Name, package.Size));

                        // Install package
                        jobs.Add(new ExtractZipJob(tmp, packageFolder, package.Name, true));

                        // Remove temporary file
                        jobs.Add(new DeleteFileJob(tmp));
                    }
                }
            }

            // Skip if no changes found
            if (jobs.Count != 0)
                JobsManager.Instance.RunSequence(jobs);
            Logger.Instance.Write("Done");
        }

        /// <summary>
        /// Adds the new engine version to the manager.
        /// </summary>
        public void AddVersion()
        {
            ManagePackages(null);
        }

        /// <summary>
        /// Loads the registry files.
        /// </summary>
        public void LoadRegistry()
        {
            // Skip if missing
            if (!File.Exists(_cacheFilePath))
                return;

            // Read all engine locations
            var lines = File.ReadAllLines(_cacheFilePath, System.Text.Encoding.UTF8);
            if (lines.Length == 0)
                return;

            // The first line is the index of the current version within the list saved earlier; -1
            // or bad text means none.
            int.TryParse(lines[0], out var recent);

            int prevVersionsLength = Versions.Count;
            var current = CurrentVersion;

            for (var i = 1; i < lines.Length; i++)
            {
                var line = lines[i];

                // Find if already added
                for (var j = 0; j < Versions.Count; j++)
                {
                    // This returns, and does not skip: one path already registered stops reading
                    // the rest of the file, the data file and the current-version pick.
                    if (Versions[j].RootFolder == line)
                        return;
                }

                // Add to records (with check)
                if (EngineVersion.IsValidInstallation(line))
                {
                    EngineVersion ver = new EngineVersion(line);
                    Versions.Add(ver);
                    // lines[0] counts from the first path, so path line i has index i-1; an entry
                    // skipped as invalid still uses up its index.
                    if (recent == i - 1)
                        current = ver;
                }
                else
                {
                    Logger.Instance.Write("Invalid engine installation in " + line);
                }
            }

            if (File.Exists(_dataFilePath))
            {
                lines = File.ReadAllLines(_dataFilePath, System.Text.Encoding.UTF8);
                // The data file is a flat list of triples (path, key, value); any other line count
                // drops the whole file.
                if (lines.Length != 0 && lines.Length % 3 == 0)
                {
                    for (int i = 0; i < lines.Length;)
                    {
                        var key = lines[i++];
                        var type = lines[i++];
                        var value = lines[i++];
                        EngineVersion ver = FindVersionByPath(key);
                        // Lookup ignores case, and unknown keys are read over and skipped.
                        if (ver != null && type == "cmd-args")
                            ver.StartupArgs = value;
                    }
                }
            }

            if (prevVersionsLength != Versions.Count)
                OnVersionsChanged();
            // The newest version is used as a fallback when no saved current one is valid.
            if (current == null && Versions.Count > 0)
                current = Versions[0];
            CurrentVersion = current;
        }

        /// <summary>
        /// Saves the registry files.
        /// </summary>
        public void SaveRegistry()
        {
            bool withData = false;

            var lines = new string[Versions.Count + 1];
            // IndexOf gives -1 when the current version is null; LoadRegistry then picks no saved
            // current version.
            lines[0] = Versions.IndexOf(CurrentVersion).ToString();

            for (int i = 0; i < Versions.Count; i++)
            {
                var ver = Versions[i];
                lines[i + 1] = ver.RootFolder;
                // Only a non-null StartupArgs is written; an empty string is still kept so that
                // clearing the args survives a restart.
                if (ver.StartupArgs != null)
                    withData = true;
            }

            File.WriteAllLines(_cacheFilePath, lines, System.Text.Encoding.UTF8);

            if (withData)
            {
                var dataLines = new List<string>();
                for (int i = 0; i < Versions.Count; i++)
                {
                    var ver = Versions[i];
                    if (ver.StartupArgs != null)
                    {
                        dataLines.Add(ver.RootFolder);
                        dataLines.Add("cmd-args");
                        dataLines.Add(ver.StartupArgs);
                    }
                }
                
                File.WriteAllLines(_dataFilePath, dataLines, System.Text.Encoding.UTF8);
            }
            else if (File.Exists(_dataFilePath))
                File.Delete(_dataFilePath);
        }

        /// <summary>
        /// Finds the engine version by name.
        /// </summary>
        /// <param name="name">The version name to locate.</param>
        /// <returns>Null if not found.</returns>
        public EngineVersion FindVersionByName(string name)
        {
            for (int i = 0; i < Versions.Count; i++)
            {
                if (string.Equals(Versions[i].Name, name, StringComparison.OrdinalIgnoreCase))
                    return Versions[i];
            }
            return null;
        }

        /// <summary>
        /// Finds the engine version by folder path.
        /// </summary>
        /// <param name="path">The version path to locate.</param>
        /// <returns>Null if not found.</returns>
        public EngineVersion FindVersionByPath(string path)
        {
            for (int i = 0; i < Versions.Count; i++)
            {
                if (string.Equals(Versions[i].RootFolder, path, StringComparison.OrdinalIgnoreCase))
                    return Versions[i];
            }
            return null;
        }

        /// <summary>
        /// Finds the engine version by version info entry.
        /// </summary>
        /// <param name="versionInfo">The version info entry.</param>
        /// <returns>Null if not found.</returns>
        public EngineVersion FindVersionByInfo(UpdateManager.VersionInfo versionInfo)
        {
            for (int i = 0; i < Versions.Count; i++)
            {
                if (Versions[i].VersionInfo == versionInfo)
                    return Versions[i];
            }
            return null;
        }

        /// <summary>
        /// Handles versions collection modifications.
        /// </summary>
        private void OnVersionsChanged()
        {
            _isNewEngineVersionAvailable = null;

            // The list is sorted newest first; NewestVersion and the current-version fallback rely
            // on index 0 being the highest.
            Versions.Sort((e, d) => d.Version.CompareTo(e.Version));

            VersionsChanged?.Invoke();

            // Ensure current is valid
            if (CurrentVersion == null && Versions.Count > 0)
                CurrentVersion = Versions[0];
        }

        /// <summary>
        /// Handles versions update info change event.
        /// </summary>
        private void OnVersionsUpdateInfoChanged()
        {
            _isNewEngineVersionAvailable = null;

            VersionsUpdateInfoChanged?.Invoke();
        }

        /// <inheritdoc />
        public override void OnStart()
        {
            // Load info
            LoadRegistry();

            // Find versions
            var path = Constants.DefaultInstallFolderPath;
            if (Directory.Exists(path))
            {
                var folders = Directory.GetDirectories(path);
                for (int i = 0; i < folders.Length; i++)
                {
                    CheckNewEngineVersion(folders[i]);
                }
            }

            // Check for updates (refresh both installed builds and the newest one)
            UpdateManager.Instance.EngineVersionsUpdated += OnEngineVersionsUpdated;
        }

        public void OnEngineVersionsUpdated()
        {
            // Update version infos
            for (int i = 0; i < Versions.Count; i++)
            {
                // Old update info is cleared first so that versions no longer matched by any
                // release show no update.
                Versions[i].VersionInfo = null;
                Versions[i].HasUpdate = false;
            }
            var versions = UpdateManager.Instance.Versions;
            if (versions.Length == 0)
            {
                Logger.Instance.Write("No engine versions found!");
                OnVersionsUpdateInfoChanged();
                return;
            }
            for (int i = 0; i < Versions.Count; i++)
            {
                var ver = Versions[i];
                var localVersion = ver.Version;
                // Dev builds are never matched against releases.
                if (!ver.IsDevBuild)
                {
                    for (int j = 0; j < versions.Length; j++)
                    {
                        var newVersion = versions[j];
                        var newAppVersion = newVersion.GetVersion();

                        // Check if has nightly tag
                        if (!string.IsNullOrEmpty(ver.Info.Branch) || !string.IsNullOrEmpty(ver.Info.Commit))
                        {
                            if (ver.Info.Branch != newVersion.Branch)
                                continue;
                        }
                        else
                        {
                            if (localVersion.Major != newAppVersion.Major || localVersion.Minor != newAppVersion.Minor)
                                continue;
                        }

                        // Check if found newer version for the editor update
                        if (ver.VersionInfo == null || ver.VersionInfo.GetVersion().CompareTo(newAppVersion) <= 0)
                        {
                            ver.VersionInfo = newVersion;
                            // A different commit counts as an update even when the version numbers
                            // are equal.
                            if (localVersion < newAppVersion || ver.Info.Commit != newVersion.Commit)
                                ver.HasUpdate = true;
                        }
                    }
                }
            }
            for (int i = 0; i < Versions.Count; i++)
            {
                var ver = Versions[i];
                if (ver.HasUpdate)
                {
                    var localVersion = ver.Version;
                    var newAppVersion = ver.VersionInfo.GetVersion();
                    Logger.Instance.Write("Engine update available for {0}", ver.RootFolder);
                    Logger.Instance.Write("Installed version: {0}, Update version: {1}", localVersion, newAppVersion);
                }
            }

            OnVersionsUpdateInfoChanged();
        }

        /// <inheritdoc />
        public override void OnExit()
        {
            // Save 
            SaveRegistry();
        }

        /// <summary>
        /// This closes an update chain and clears IsUpdating on success, failure or cancel.
        /// </summary>
        private sealed class UpdateEndJob : Job
        {
            private EngineVersion _version;

            public UpdateEndJob(EngineVersion version)
                : base("Ending Update")
            {
                _version = version;
            }

            /// <inheritdoc />
            protected override void Do()
            {
                _version.IsUpdating = false;
            }

            /// <inheritdoc />
            protected override void Fail()
            {
                Do();
                base.Fail();
            }

            /// <inheritdoc />
            public override void Cancel()
            {
                Do();
                base.Cancel();
            }
        }
    }
}
