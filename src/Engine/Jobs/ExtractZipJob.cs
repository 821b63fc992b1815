using FlaxClient.Utilities;
using ICSharpCode.SharpZipLib.Zip;

namespace FlaxClient.Engine.Jobs
{
    /// <summary>
    /// Extracts the zip archive into the folder.
    /// </summary>
    internal class ExtractZipJob : Job
    {
        public string ZipPath;
        public string Folder;
        public bool Overwrite;

        /// <param name="overwrite">True to replace the files that the folder already holds, false to keep them.</param>
        public ExtractZipJob(string zipPath, string folder, string name, bool overwrite = true)
            : base("Extracting " + name)
        {
            ZipPath = zipPath;
            Folder = folder;
            Overwrite = overwrite;
        }

        /// <inheritdoc />
        protected override void Do()
        {
            Logger.Instance.Write("Extract {0} to {1}", ZipPath, Folder);

            // The count includes folder entries, so the final report below is what brings progress
            // to 100.
            long count, done = 0;
            using (var file = new ZipFile(ZipPath))
                count = file.Count;
            var events = new FastZipEvents();
            events.CompletedFile = (sender, e) =>
            {
                Progress?.Invoke(++done * 100.0f / count);
                // False stops FastZip after this file; the job then returns normally instead of
                // throwing.
                e.ContinueRunning = !IsCancelled;
            };
            // Never keeps files already in the folder; the last true restores file times from the
            // archive.
            new FastZip(events) { CreateEmptyDirectories = true }.ExtractZip(ZipPath, Folder, Overwrite ? FastZip.Overwrite.Always : FastZip.Overwrite.Never, null, null, null, true);
            Progress?.Invoke(100.0f);
        }
    }
}
