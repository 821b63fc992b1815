/*
 * Installs the sample projects by queuing one ordered job sequence, and does nothing if samples
 * already exist. The archive is downloaded to a temp file, extracted into a hidden folder under
 * the projects path, and its root folder is moved to the install location. The temporary folder is
 * then deleted. Each listed project gets its Preview.png copied to Cache/icon.png, matching where
 * package extraction puts icons, and is then checked as a project.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FlaxClient.Utilities;

namespace FlaxClient.Engine
{
    internal class Samples
    {
        /// <summary>
        /// The FLAX_SAMPLES_URL environment variable, when set, replaces the default download
        /// address.
        /// </summary>
        public static string DownloadUrl = Environment.GetEnvironmentVariable("FLAX_SAMPLES_URL") ?? "https://github.com/FlaxEngine/FlaxSamples/archive/master.zip";
        /// <summary>
        /// Folder at the top of the downloaded archive; it is moved as a whole into the install
        /// location.
        /// </summary>
        public static string ZipRootPath = "FlaxSamples-master";
        public static string[] ProjectNames = { "BasicTemplate", "FirstPersonShooterTemplate", "GraphicsFeaturesTour", "MaterialsFeaturesTour", "PhysicsFeaturesTour", "ParticlesFeaturesTour", "ThirdPersonShooterTemplate" };

        public static string InstallLocation => Path.Combine(Constants.DefaultProjectsPath, "FlaxSamples");

        public static bool HasSamples
        {
            get
            {
                var path = InstallLocation;
                // An existing but empty install folder counts as no samples, so the download runs
                // again.
                return Directory.Exists(path) && Directory.GetDirectories(path).Length > 0;
            }
        }

        public static void Get()
        {
            if (HasSamples)
                return;

            Logger.Instance.Write("Downloading FlaxSamples...");

            // Start new download
            var message = "Flax Samples";
            // A random file name keeps separate downloads from colliding in the temp folder.
            var tmpFile = Path.Combine(Constants.TempFolderPath, Guid.NewGuid().ToString("N"));
            var tempRoot = Path.Combine(Constants.DefaultProjectsPath, ".FlaxSamplesTmp");
            var destination = InstallLocation;
            var jobs = new List<Jobs.Job>();
            jobs.Add(new Jobs.DownloadJob(DownloadUrl, tmpFile, message));
            jobs.Add(new Jobs.ExtractZipJob(tmpFile, tempRoot, message, false));
            jobs.Add(new Jobs.MoveFolderJob(Path.Combine(tempRoot, ZipRootPath), destination));
            jobs.Add(new Jobs.DeleteFolderJob(tempRoot));
            foreach (var name in ProjectNames)
            {
                jobs.Add(new Jobs.CopyFileJob(Path.Combine(destination, name, "Preview.png"), Path.Combine(destination, name, "Cache", "icon.png")));
            }
            foreach (var name in ProjectNames)
            {
                jobs.Add(new Jobs.CheckProjectJob(Path.Combine(destination, name)));
            }
            // Jobs are listed in dependency order: the copy and check steps need the folder
            // produced by the move.
            JobsManager.Instance.RunSequence(jobs);
        }
    }
}
