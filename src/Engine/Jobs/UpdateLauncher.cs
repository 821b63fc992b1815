using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using FlaxClient.Utilities;

namespace FlaxClient.Engine.Jobs
{
    /// <summary>
    /// Puts the downloaded launcher files in place of the running launcher's, starts the new launcher
    /// and asks this one to exit (the new one waits for it to close).
    /// </summary>
    internal class UpdateLauncher : Job
    {
        public UpdateManager.EngineInfoPublic.LauncherInfo Info;
        public string CacheFolder;

        public UpdateLauncher(UpdateManager.EngineInfoPublic.LauncherInfo info, string cacheFolder)
            : base("Updating launcher")
        {
            Info = info;
            CacheFolder = cacheFolder;
        }

        /// <inheritdoc />
        protected override void Do()
        {
            var targetFolder = Application.StartupPath;
            Logger.Instance.Write("Update launcher to version {0} in {1}", Info.Version, targetFolder);

            var files = Directory.GetFiles(CacheFolder, "*", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; i++)
            {
                var target = Path.Combine(targetFolder, files[i].Substring(CacheFolder.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (File.Exists(target))
                {
                    // A running file can't be overwritten but can be renamed
                    var old = target + ".old";
                    if (File.Exists(old))
                        File.Delete(old);
                    File.Move(target, old);
                }
                File.Copy(files[i], target);
                Progress?.Invoke((i + 1) * 100.0f / files.Length);
            }

            Logger.Instance.Write("Starting the updated launcher");
            Process.Start(Application.ExecutablePath);
            Client.Instance.RequestExit();
        }
    }
}
