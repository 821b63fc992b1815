/*
 * Job that deletes the single file at Path when run, logging the path first.
 */
using System.IO;
using FlaxClient.Utilities;

namespace FlaxClient.Engine.Jobs
{
    /// <summary>
    /// Delete the file.
    /// </summary>
    internal class DeleteFileJob : Job
    {
        public string Path;

        public DeleteFileJob(string path)
            : base("Removing file")
        {
            Path = path;
        }

        /// <inheritdoc />
        protected override void Do()
        {
            Logger.Instance.Write("Delete file {0}", Path);

            // A file that is already gone is not an error; File.Delete returns without throwing.
            File.Delete(Path);
        }
    }
}
