/*
 * Job that copies one file to a destination path, creating any missing destination folders first
 * and replacing a file already there.
 */
using System.IO;
using FlaxClient.Utilities;

namespace FlaxClient.Engine.Jobs
{
    /// <summary>
    /// Copy the file.
    /// </summary>
    internal class CopyFileJob : Job
    {
        public string SrcPath;
        public string DstPath;

        public CopyFileJob(string srcPath, string dstPath)
            : base("Copying file")
        {
            SrcPath = srcPath;
            DstPath = dstPath;
        }

        /// <inheritdoc />
        protected override void Do()
        {
            Logger.Instance.Write("Copy file {0} to {1}", SrcPath, DstPath);

            // GetDirectoryName gives null for a root or null path, so the folder step is skipped
            // then; CreateDirectory also makes any missing parent folders.
            var targetFolder = Path.GetDirectoryName(DstPath);
            if (targetFolder != null && !Directory.Exists(targetFolder))
                Directory.CreateDirectory(targetFolder);

            File.Copy(SrcPath, DstPath, true);
        }
    }
}
