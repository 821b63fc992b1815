using System.IO;
using System.Net.Http;
using FlaxClient.Utilities;

namespace FlaxClient.Engine.Jobs
{
    /// <summary>
    /// Downloads the file from the web address.
    /// </summary>
    internal class DownloadJob : Job
    {
        /// <summary>
        /// No timeout, so a large file isn't cut off by the default 100 seconds; one client serves
        /// every download.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        public string Url;
        public string Path;
        public long Size;

        /// <param name="size">The expected size in bytes, used for the progress when the server sends no length.</param>
        public DownloadJob(string url, string path, string name, long size = 0)
            : base("Downloading " + name)
        {
            Url = url;
            Path = path;
            Size = size;
        }

        /// <inheritdoc />
        protected override void Do()
        {
            Logger.Instance.Write("Download {0} to {1}", Url, Path);

            var folder = System.IO.Path.GetDirectoryName(Path);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);

            // ResponseHeadersRead streams the body to disk instead of holding the whole file in
            // memory.
            using (var response = _client.GetAsync(Url, HttpCompletionOption.ResponseHeadersRead).Result)
            {
                response.EnsureSuccessStatusCode();
                // With neither a length header nor Size, total is 0 and no progress is reported.
                var total = response.Content.Headers.ContentLength ?? Size;
                using (var input = response.Content.ReadAsStreamAsync().Result)
                using (var output = File.Create(Path))
                {
                    var buffer = new byte[64 * 1024];
                    long done = 0;
                    int read;
                    // Cancellation is seen only between reads, and the partial file stays on disk.
                    while (!IsCancelled && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        done += read;
                        // Clamped because Size can be smaller than the real body; 32 MB of 64 MB
                        // gives 50.
                        if (total > 0)
                            Progress?.Invoke(System.Math.Min(100.0f, done * 100.0f / total));
                    }
                }
            }
            // Thrown after the streams close, so Run logs it and cancels the rest of the chain.
            if (IsCancelled)
                throw new System.OperationCanceledException("Download cancelled.");
            Logger.Instance.Write("Downloaded {0}", Tools.BytesToText(new FileInfo(Path).Length));
        }
    }
}
