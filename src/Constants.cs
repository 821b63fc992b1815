using System;
using System.IO;

namespace FlaxClient
{
    static class Constants
    {
        /// <summary>
        /// Startup executable version (used to check if update is needed).
        /// </summary>
        public const int Version = 32;

        /// <summary>
        /// Launcher program name.
        /// </summary>
        public const string AppName = "Flax";

        /// <summary>
        /// Name of the mutex that is used to ensure that only one launcher instance is running. It's global (from all users sessions).
        /// </summary>
        public const string AppMutexName = "Flax";

        /// <summary>
        /// Default local folder path to store client files.
        /// </summary>
        public static readonly string CacheFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.AppName);

        /// <summary>
        /// Default local folder to store temp files.
        /// </summary>
        public static readonly string TempFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp", Constants.AppName);

        /// <summary>
        /// Default local folder path to install Flax (user can change it later).
        /// </summary>
        public static readonly string DefaultInstallFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Constants.AppName);

        /// <summary>
        /// Default local folder path to create and store projects.
        /// </summary>
        public static readonly string DefaultProjectsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Flax Projects");

        /// <summary>
        /// URL address of backend API.
        /// </summary>
        public static readonly string BackendUrl = Environment.GetEnvironmentVariable("FLAX_BACKEND_URL") ?? "https://api.launcher.example";

        /// <summary>
        /// URL address of frontend website.
        /// </summary>
        public static readonly string FrontendUrl = Environment.GetEnvironmentVariable("FLAX_FRONTEND_URL") ?? "https://store.launcher.example";

        /// <summary>
        /// True if engine downloading feature requires the login.
        /// </summary>
        public static readonly bool LoginRequiredForDownload = false;
    }
}
