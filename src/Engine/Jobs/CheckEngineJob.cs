using System.Windows.Forms;
using FlaxClient.Utilities;

namespace FlaxClient.Engine.Jobs
{
    /// <summary>
    /// Check if there is a new engine version linked at the given location.
    /// </summary>
    internal class CheckEngineJob : Job
    {
        public string Path;
        public bool SetCurrent;

        public CheckEngineJob(string path, bool setCurrent = false)
            : base("Checking engine")
        {
            Path = path;
            SetCurrent = setCurrent;
        }

        /// <inheritdoc />
        protected override void Do()
        {
            Logger.Instance.Write("Checking engine in {0}", Path);
            var newVer = VersionsManager.Instance.CheckNewEngineVersion(Path);
            // Only a successful check becomes current; a failed one leaves the current version as
            // it is.
            if (SetCurrent && newVer != null)
                VersionsManager.Instance.CurrentVersion = newVer;
        }
    }
}
