using FlaxClient.Utilities;

namespace FlaxClient.Engine.Jobs
{
    /// <summary>
    /// Check if there is a new project version linked at the given location.
    /// </summary>
    class CheckProjectJob : Job
    {
        public string Path;

        public CheckProjectJob(string path)
            : base("Checking project")
        {
            Path = path;
        }

        /// <inheritdoc />
        protected override void Do()
        {
            Logger.Instance.Write("Checking project in {0}", Path);
            // The result is ignored; ProjectsManager registers the project itself.
            ProjectsManager.Instance.CheckProject(Path);
        }
    }
}
