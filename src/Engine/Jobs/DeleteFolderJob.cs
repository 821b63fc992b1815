/*
 * Job that removes a folder and everything inside it when run, logging the path first.
 */
using System.IO;
using FlaxClient.Utilities;

namespace FlaxClient.Engine.Jobs
{
    /// <summary>
    /// Deletes the folder
    /// </summary>
    internal class DeleteFolderJob : Job
    {
        public string Path;

        public DeleteFolderJob(string path) 
            : base("Removing folder")
        {
            Path = path;
        }

        /// <inheritdoc />
        protected override void Do()
        {
            Logger.Instance.Write("Delete folder {0}", Path);

            // The recursive flag deletes all contents; a folder that doesn't exist makes this
            // throw DirectoryNotFoundException.
            Directory.Delete(Path, true);
        }
    }
}
