using System.IO;
using FlaxClient.Utilities;

namespace FlaxClient.Engine.Jobs
{
    /// <summary>
    /// Writes the build branch and commit into the engine's project file.
    /// </summary>
    internal class PatchProjectJob : Job
    {
        public string EngineRoot;
        public string Branch;
        public string Commit;

        public PatchProjectJob(string engineRoot, string branch, string commit)
            : base("Patching engine project")
        {
            EngineRoot = engineRoot;
            Branch = branch;
            Commit = commit;
        }

        /// <inheritdoc />
        protected override void Do()
        {
            var path = Path.Combine(EngineRoot, "Flax.flaxproj");
            Logger.Instance.Write("Patch {0} with branch {1} and commit {2}", path, Branch, Commit);

            // Without a project file a minimal one is written, and its null fields, such as
            // Version, are left out.
            var info = File.Exists(path) ? ProjectInfo.Load(path) : new ProjectInfo { Name = "Flax", ProjectFolderPath = EngineRoot, ProjectPath = path };
            info.Branch = Branch;
            info.Commit = Commit;
            // Save needs ProjectPath, which Load or the initializer above has set.
            info.Save();
        }
    }
}
