/*
 * Defines the JSON shapes for engine builds: a version entry with its downloadable packages, and
 * the public and per-user wrappers that each carry a versions list. Version entries sort newest
 * first by their parsed version string, which lets the merged list put the newest build at index
 * zero. The wrappers start with empty arrays and strings, so they can be merged before any fetch
 * has filled them.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using FlaxClient.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FlaxClient.Engine
{
    /// <summary>
    /// Flax Engine version/build update manager
    /// </summary>
    public sealed partial class UpdateManager : FlaxModule
    {
        /// <summary>
        /// Single version information (name, branch, url, packages list, etc.).
        /// </summary>
        public class VersionInfo : IComparable, IComparable<VersionInfo>
        {
            [JsonProperty("name")]
            public string Name;
            [JsonProperty("installname")]
            public string InstallName;
            [JsonProperty("branch")]
            public string Branch;
            [JsonProperty("commit")]
            public string Commit;
            [JsonProperty("version")]
            public string Version;
            [JsonProperty("packages")]
            public PackageInfo[] Packages;

            public Version GetVersion()
            {
                return System.Version.Parse(Version);
            }

            /// <summary>
            /// Two entries are the same release when they have the same branch and the same
            /// major.minor. Build and revision are ignored, so 1.5.6190 and 1.5.6200 on one branch
            /// match, but 1.5 and 1.6 do not.
            /// </summary>
            public bool IsEqualRelease(VersionInfo other)
            {
                if (Branch != other.Branch)
                    return false;
                var v = GetVersion();
                var v2 = other.GetVersion();
                return v.Major == v2.Major && v.Minor == v2.Minor;
            }

            public int CompareTo(object obj)
            {
                if (obj is VersionInfo version)
                    return CompareTo(version);
                // Null and any object that is not a VersionInfo get 1, which places this entry
                // after it in sort order.
                return 1;
            }

            public int CompareTo(VersionInfo other)
            {
                // The operands are swapped so sorting is descending. For this 1.2 and other 1.5,
                // 1.5.CompareTo(1.2) is positive, so 1.2 follows 1.5 and the newest version comes
                // first.
                return other.GetVersion().CompareTo(GetVersion());
            }
        }

        /// <summary>
        /// Flax Engine build package description.
        /// </summary>
        public class PackageInfo
        {
            [JsonProperty("name")]
            public string Name;
            [JsonProperty("requried")]
            public bool Required; // Is the package required (base editor, etc.)
            [JsonProperty("default")]
            public bool Default; // If package is selected by default
            [JsonProperty("targetPath")]
            public string TargetPath;
            [JsonProperty("url")]
            public string Url;
            [JsonProperty("size")]
            public long Size;
        }

        /// <summary>
        /// Logged user info for Engine updating
        /// </summary>
        public class EngineInfoUser
        {
            [JsonProperty("username")]
            public string Username = string.Empty;
            /// <summary>
            /// Starts empty so the merge can add it before any response is parsed. An explicit null
            /// in the JSON is replaced with an empty array by SetupEngineVersion.
            /// </summary>
            [JsonProperty("versions")]
            public VersionInfo[] Versions = new VersionInfo[0];
        }

        /// <summary>
        /// Public Engine updates info.
        /// </summary>
        public class EngineInfoPublic
        {
            [JsonProperty("launcher")]
            public LauncherInfo Launcher = new LauncherInfo();
            [JsonProperty("download")]
            public string Download = string.Empty;
            [JsonProperty("versions")]
            public VersionInfo[] Versions = new VersionInfo[0];

            public class LauncherInfo
            {
                [JsonProperty("version")]
                public int Version;
                [JsonProperty("url")]
                public string Url;
            }
        }
    }
}
