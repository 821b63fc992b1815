/*
 * Shows a launcher update prompt or notification once the engine's public info arrives, and
 * downloads and installs a newer launcher on request. OnStart must run first, since it hooks
 * OnEngineInfoUpdated to UpdateManager's info event. That handler compares the published launcher
 * version with Constants.Version and may call StartUpdate, which queues the download, extract and
 * install jobs as one ordered sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using FlaxClient.Engine.Jobs;

namespace FlaxClient.Engine
{
    /// <summary>
    /// Handles the launcher app update logic.
    /// </summary>
    public sealed class LauncherUpdateManager : FlaxModule
    {
        private static readonly LauncherUpdateManager _instance = new LauncherUpdateManager();
        private bool _canCheckUpdate = true;
        /// <summary>
        /// Set by the first StartUpdate call and never cleared here, so later calls in the same run
        /// do nothing.
        /// </summary>
        private bool _isUpdateStarted;

        public static LauncherUpdateManager Instance => _instance;

        public override void OnStart()
        {
            UpdateManager.Instance.EnginePublicInfoUpdated += OnEngineInfoUpdated;
        }

        /// <summary>
        /// Runs the launcher update process (may show UI).
        /// </summary>
        public void StartUpdate()
        {
            if (_isUpdateStarted)
                return;
            _isUpdateStarted = true;

            Utilities.Logger.Instance.Write("Starting launcher update fetching");

            var info = UpdateManager.Instance.EnginePublic.Launcher;
            var list = new List<Job>();

            var cacheFolder = Path.Combine(Constants.CacheFolderPath, "LauncherUpdate");
            var zipFile = Path.Combine(Constants.TempFolderPath, Guid.NewGuid().ToString("N"));
            // The jobs run in order: the old cache folder is cleared so extraction starts empty,
            // the downloaded archive is deleted only after it is extracted, and UpdateLauncher
            // runs last on the extracted files.
            if (Directory.Exists(cacheFolder))
                list.Add(new DeleteFolderJob(cacheFolder));
            list.Add(new DownloadJob(info.Url, zipFile, "Launcher Update"));
            list.Add(new ExtractZipJob(zipFile, cacheFolder, "Launcher Update"));
            list.Add(new DeleteFileJob(zipFile));
            list.Add(new UpdateLauncher(info, cacheFolder));
            JobsManager.Instance.RunSequence(list);
        }

        private void OnEngineInfoUpdated()
        {
            // Check only once
            if (!_canCheckUpdate)
                return;
            _canCheckUpdate = false;

            var info = UpdateManager.Instance.EnginePublic.Launcher;
            Utilities.Logger.Instance.Write("Newest launcher version: {0}", info.Version);

            if (info.Version <= Constants.Version)
                return;

            // Notifying update
            Utilities.Logger.Instance.Write("Launcher update is ready. Showing the notification.");
            // Versions are compared as an integer gap. With the current version at 10 and the
            // newest at 16, the gap is 6 and the user is asked. At 13 the gap is 3, and only the
            // notification is shown.
            int versionsDelta = info.Version - Constants.Version;
            if (versionsDelta > 4)
            {
                if (MessageBox.Show("Flax Launcher update is available. Do you want to install it now?", "Launcher update", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    Utilities.Logger.Instance.Write("User wants to update");
                    StartUpdate();
                    return;
                }
                else
                {
                    Utilities.Logger.Instance.Write("User skipped the update");
                }
            }
            Client.Instance.NotifyUpdate();
        }
    }
}
