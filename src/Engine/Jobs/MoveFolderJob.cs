using System.IO;
using FlaxClient.Utilities;

namespace FlaxClient.Engine.Jobs
{
    /// <summary>
    /// Moves the folder to the new location.
    /// </summary>
    internal class MoveFolderJob : Job
    {
        public string SrcPath;
        public string DstPath;

        public MoveFolderJob(string srcPath, string dstPath)
            : base("Moving folder")
        {
            SrcPath = srcPath;
            DstPath = dstPath;
        }

        /// <inheritdoc />
        protected override void Do()
        {
            Logger.Instance.Write("Move folder {0} to {1}", SrcPath, DstPath);

            // Directory.Move needs the destination's parent but throws if the destination exists;
            // it also fails across volumes.
            var parent = Path.GetDirectoryName(DstPath);
            if (!string.IsNullOrEmpty(parent))
                Directory.CreateDirectory(parent);
            Directory.Move(SrcPath, DstPath);
        }
    }
}
