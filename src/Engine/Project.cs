/*
 * Wraps one project's info for the launcher. Load reads that info from the folder's single
 * .flaxproj file, or else from an older Project.xml, and adds the last opened engine version from
 * the cache folder. Create writes a .flaxproj named after the project. The constructor is private,
 * so instances come only from these two methods. Open and GenProjectFiles choose an engine by the
 * project's nickname and then the current version, and hand over the project or its folder; Unlink
 * and Delete pass the project to the projects manager.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using FlaxClient.Utilities;
using Ganss.Xss;

namespace FlaxClient.Engine
{
    /// <summary>
    /// Describes single project that user want to work on.
    /// </summary>
    public sealed class Project
    {
        /// <summary>
        /// The project info.
        /// </summary>
        public readonly ProjectInfo Info;

        /// <summary>
        /// The last opened version.
        /// </summary>
        public Version LastOpenedVersion;

        /// <summary>
        /// Gets the project name.
        /// </summary>
        public string Name => Info.Name;

        /// <summary>
        /// Gets the project root folder.
        /// </summary>
        public string RootFolder => Info.ProjectFolderPath;

        /// <summary>
        /// The project icon file path.
        /// </summary>
        public string IconFilePath
        {
            get
            {
                // Prefers the icon cached inside the project folder; otherwise falls back to a
                // bundled default resolved against the process's current working directory, so it
                // depends on where the launcher was started from.
                var icon = Path.Combine(Info.ProjectFolderPath, "Cache\\icon.png");
                if (File.Exists(icon))
                    return icon;
                return Path.Combine(Environment.CurrentDirectory, "html\\assets\\img\\project.png");
            }
        }

        /// <summary>
        /// The old project file name.
        /// </summary>
        private static string OldProjectFileName = "Project.xml";

        /// <summary>
        /// Initializes a new instance of the <see cref="Project"/> class.
        /// </summary>
        /// <param name="info">The project info.</param>
        private Project(ProjectInfo info)
        {
            Info = info;
        }

        /// <summary>
        /// Unlinks from the recent projects list.
        /// </summary>
        public void Unlink()
        {
            ProjectsManager.Instance.UnlinkProject(this);
        }

        /// <summary>
        /// Deletes the project folder from the disk and unlinks it.
        /// </summary>
        public void Delete()
        {
            ProjectsManager.Instance.DeleteProject(this);
        }

        /// <summary>
        /// Runs the project using associated engine version.
        /// </summary>
        public void Open()
        {
            // With no engines registered there is nothing to launch, so the user is told to
            // install one and nothing else runs.
            if (VersionsManager.Instance.Versions.Count == 0)
            {
                MessageBox.Show("To open the project you need to install the engine first. Use \"Add Version\" button and get the Flax Editor.");
                return;
            }

            // Pick version based on project settings
            EngineVersion v = null;
            if (!string.IsNullOrEmpty(Info.EngineNickname))
            {
                // Case-insensitive nickname match, first hit wins; e.g. project nickname "dev"
                // matches an engine nicknamed "DEV". With no match or an empty nickname, the
                // current (default) version is used instead.
                v = VersionsManager.Instance.Versions.FirstOrDefault(x => string.Equals(x.Info.EngineNickname, Info.EngineNickname, StringComparison.OrdinalIgnoreCase));
            }
            if (v == null)
                v = VersionsManager.Instance.CurrentVersion;
            // Engines exist but none is set as current, so there is nothing to pick and the user
            // is asked to choose a default.
            if (v == null)
            {
                MessageBox.Show("Please select the default engine version to use for projects opening.");
                return;
            }

            // Launch the editor
            v.Open(this);
        }

        /// <summary>
        /// Runs the project files generation action using an associated engine version.
        /// </summary>
        public void GenProjectFiles()
        {
            // These checks and prompts mirror Open's, so both actions react the same way when no
            // engine is available.
            if (VersionsManager.Instance.Versions.Count == 0)
            {
                MessageBox.Show("To open the project you need to install the engine first. Use \"Add Version\" button and get the Flax Editor.");
                return;
            }

            // Pick version based on project settings
            EngineVersion v = null;
            // Same engine selection as Open, so both actions use the same engine for a given
            // project.
            if (!string.IsNullOrEmpty(Info.EngineNickname))
            {
                v = VersionsManager.Instance.Versions.FirstOrDefault(x => string.Equals(x.Info.EngineNickname, Info.EngineNickname, StringComparison.OrdinalIgnoreCase));
            }
            if (v == null)
                v = VersionsManager.Instance.CurrentVersion;
            if (v == null)
            {
                MessageBox.Show("Please select the default engine version to use for projects opening.");
                return;
            }

            // Run the scripts
            v.GenProjectFiles(RootFolder);
        }

        /// <summary>
        /// Loads the project at given folder
        /// </summary>
        /// <param name="path">The project folder path</param>
        /// <returns>The project object or null if cannot</returns>
        public static Project Load(string path)
        {
            if (!Directory.Exists(path))
            {
                // Shouldn't fail because RootFolder could already be invalid path user has typed manually.
                return null;
            }

            try
            {
                ProjectInfo info;
                
                // Load info
                var projectFiles = Directory.GetFiles(path, "*.flaxproj", SearchOption.TopDirectoryOnly);
                // Exactly one .flaxproj is read; two or more are ambiguous and rejected, and none
                // falls back to the older XML file.
                if (projectFiles.Length == 1)
                {
                    info = ProjectInfo.Load(projectFiles[0]);
                }
                else if (projectFiles.Length > 1)
                {
                    Logger.Instance.Write("Too many project files. Don't know which to pick.");
                    return null;
                }
                else
                {
                    // Fallback to old project file
                    if (File.Exists(Path.Combine(path, OldProjectFileName)))
                    {
                        info = new ProjectInfo();

                        Logger.Instance.Write("Loading project file from \"" + path + "\"...");

                        // Load
                        XmlDocument xml = new XmlDocument();
                        // Clearing the resolver stops XmlDocument from loading external DTDs or
                        // entities referenced by the file.
                        xml.XmlResolver = null;
                        xml.Load(Path.Combine(path, OldProjectFileName));
                        var mainNode = xml["Project"];

                        if (mainNode == null)
                        {
                            Logger.Instance.Write("Invalid project file scheme.");
                            return null;
                        }

                        var node = mainNode["Name"];
                        if (node == null)
                        {
                            Logger.Instance.Write("Missing project name entry.");
                            return null;
                        }

                        // With every tag removed from the allow-list, the sanitizer strips all
                        // markup from the name, leaving only its text.
                        var htmlSanitizer = new HtmlSanitizer();
                        htmlSanitizer.AllowedTags.Clear();
                        info.Name = htmlSanitizer.Sanitize(node.InnerText);

                        node = mainNode["DefaultSceneId"];
                        if (node != null)
                            info.DefaultScene = node.InnerText;
                        node = mainNode["DefaultSceneSpawnPos"];
                        // Vector3.TryParse takes the XML node itself; a missing or unparsable node
                        // leaves the spawn default untouched.
                        if (node != null && Vector3.TryParse(node, out var pos))
                            info.DefaultSceneSpawn.Position = pos;
                        node = mainNode["DefaultSceneSpawnDir"];
                        if (node != null && Vector3.TryParse(node, out var dir))
                            info.DefaultSceneSpawn.Direction = dir;
                        node = mainNode["MinVersionSupported"];
                        // The old format stores a single integer, kept as the build part; e.g.
                        // "6200" becomes version 0.0.6200.
                        if (node != null && int.TryParse(node.InnerText, out int engine))
                            info.MinEngineVersion = new Version(0, 0, engine);
                        info.ProjectFolderPath = path;
                        info.ProjectPath = Path.Combine(path, OldProjectFileName);

                        // This throw is caught below, so an empty name (including one that was
                        // only markup) makes Load return null.
                        if (string.IsNullOrEmpty(info.Name))
                        {
                            throw new Exception("Missing project name.");
                        }
                        if (info.Version == null)
                        {
                            info.Version = new Version(1, 0);
                        }
                        if (info.Version.Revision == 0)
                        {
                            info.Version = new Version(info.Version.Major, info.Version.Minor, info.Version.Build);
                        }
                        if (info.Version.Build == 0 && info.Version.Revision == -1)
                        {
                            info.Version = new Version(info.Version.Major, info.Version.Minor);
                        }
                    }
                    else
                    {
                        return null;
                    }
                }

                // Init
                var project = new Project(info);

                // The cache file holds three Int32 values (major, minor, build) in its first 12
                // bytes, read in the machine's byte order; shorter files leave LastOpenedVersion
                // null.
                var v = Path.Combine(path, "Cache", "version");
                if (File.Exists(v))
                {
                    // A read failure here only loses LastOpenedVersion; the project is still
                    // returned.
                    try
                    {
                        var bytes = File.ReadAllBytes(v);
                        if (bytes.Length >= 12)
                        {
                            var major = BitConverter.ToInt32(bytes, 0);
                            var minor = BitConverter.ToInt32(bytes, 4);
                            var build = BitConverter.ToInt32(bytes, 8);
                            project.LastOpenedVersion = new Version(major, minor, build);
                        }
                    }
                    catch
                    {
                        // Ignored
                    }
                }
                return project;
            }
            catch (Exception ex)
            {
                // Any other failure, including the missing-name throw, is logged and turned into a
                // null result instead of propagating.
                Logger.Instance.Write(ex, "Failed to read project.");
                return null;
            }
        }

        /// <summary>
        /// Creates or renames a project in an existing folder. Exactly one .flaxproj there is
        /// loaded and deleted so its settings carry over under the new name; zero or several start
        /// from a blank info. The result is saved as &lt;name&gt;.flaxproj, e.g. name "Game" gives
        /// Game.flaxproj in the folder. Unlike Load, errors such as a missing folder are not
        /// caught.
        /// </summary>
        public static Project Create(string path, string name)
        {
            var projectFiles = Directory.GetFiles(path, "*.flaxproj", SearchOption.TopDirectoryOnly);
            ProjectInfo info;
            if (projectFiles.Length == 1)
            {
                info = ProjectInfo.Load(projectFiles[0]);
                File.Delete(projectFiles[0]);
            }
            else
            {
                info = new ProjectInfo { ProjectFolderPath = path };
            }

            info.Name = name;
            var project = new Project(info);
            // Removes any file the info still points at, so a file under the old name doesn't
            // remain once the path is replaced.
            if (File.Exists(project.Info.ProjectPath))
            {
                File.Delete(project.Info.ProjectPath);
            }
            project.Info.ProjectPath = Path.Combine(project.Info.ProjectFolderPath, name + ".flaxproj");
            project.Info.Save();
            return project;
        }
    }
}
