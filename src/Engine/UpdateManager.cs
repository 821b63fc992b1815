/*
 * Keeps one merged, newest-first list of engine builds from three sources: the public server
 * listing, the logged-in user's listing, and the latest successful master build from GitHub
 * Actions. Each gather method fetches or receives its data, sorts it, stores it in its own field,
 * and then calls the shared merge. The merge rebuilds the combined array under a lock and raises
 * the versions event. On start the public and GitHub fetches run on background tasks, so merges
 * and events can arrive from different threads in any order. Logout empties the user data and
 * merges again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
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
        private static readonly UpdateManager _instance = new UpdateManager();

        /// <summary>
        /// The merge always assigns a fresh array and never changes this one. A reader holding the
        /// array from Versions or NewestVersion therefore keeps a consistent snapshot.
        /// </summary>
        private VersionInfo[] _versions = new VersionInfo[0]; // Sorted
        private readonly object _versionsLocker = new object();

        public static UpdateManager Instance => _instance;

        public EngineInfoPublic EnginePublic = new EngineInfoPublic();
        public EngineInfoUser EngineUser = new EngineInfoUser();
        /// <summary>
        /// Null until a GitHub fetch finds a usable build, and reset to null at the start of every
        /// such fetch.
        /// </summary>
        public VersionInfo EngineGithub;
        public VersionInfo NewestVersion => _versions.Length == 0 ? null : _versions[0];
        public VersionInfo[] Versions => _versions;

        /// <summary>
        /// These events are raised on whichever thread ran the gather or logout. Exceptions thrown
        /// by listeners are caught and logged, so they never reach the caller.
        /// </summary>
        public event Action EnginePublicInfoUpdated;
        public event Action EngineUserInfoUpdated;
        public event Action EngineVersionsUpdated;

        /// <summary>
        /// Gathers the public info (from server).
        /// </summary>
        public void GatherPublicEngineInfo()
        {
            try
            {
                var sw = Stopwatch.StartNew();
                // Returns the body synchronously, so this method blocks until the request ends;
                // OnStart runs it on a background task.
                var response = Tools.Get(Constants.BackendUrl + "/launcher/engine");
                // An empty or failed response leaves the previous public info in place and returns
                // here, with no merge and no listener event.
                if (string.IsNullOrEmpty(response))
                {
                    Logger.Instance.Write("Failed to get the engine public updated info.");
                    return;
                }
                // The stopwatch is stopped only after a usable response, so only successful
                // requests have their time logged.
                sw.Stop();
                Logger.Instance.Write($"Get Engine public updates status in {sw.ElapsedMilliseconds} ms");

                var info = JsonConvert.DeserializeObject<EngineInfoPublic>(response);
                SetupEngineVersion(ref info.Versions);
                // Assigned only after parsing and sorting succeed. If either throws, the previous
                // public info stays in place.
                EnginePublic = info;
                Logger.Instance.Write("Engine public info fetched!");
            }
            catch (Exception ex)
            {
                Logger.Instance.Write(ex, "Failed to check for public engine updates.");
            }

            // Runs after a parsed response and after an exception, so listeners get a current
            // merged list.
            UpdateEngineVersions();

            try
            {
                // This event is raised after the versions event, so its listeners already see a
                // merged list that includes the new public builds.
                EnginePublicInfoUpdated?.Invoke();
            }
            catch (Exception ex)
            {
                Logger.Instance.Write(ex, "Failed to process engine updates info.");
            }
        }

        /// <summary>
        /// Updates the user info (from server).
        /// </summary>
        public void GatherUserEngineInfo(string response)
        {
            try
            {
                // As with the public fetch, an empty response returns from the whole method
                // without merging or raising any event.
                if (string.IsNullOrEmpty(response))
                {
                    Logger.Instance.Write("Invalid engine updated info.");
                    return;
                }
                Logger.Instance.Write("Engine updates status is fine");

                // A parse or sort failure goes to the catch below and keeps the previous user
                // info. It still leads to a merge and to both events.
                var info = JsonConvert.DeserializeObject<EngineInfoUser>(response);
                SetupEngineVersion(ref info.Versions);
                EngineUser = info;
                Logger.Instance.Write("Engine versions info fetched!");
            }
            catch (Exception ex)
            {
                Logger.Instance.Write(ex, "Failed to check for engine updates.");
            }

            UpdateEngineVersions();

            try
            {
                EngineUserInfoUpdated?.Invoke();
            }
            catch (Exception ex)
            {
                Logger.Instance.Write(ex, "Failed to process engine updates info.");
            }
        }

        // docs: https://developer.github.com/v3/actions/artifacts/
        public void GatherGithubInfo()
        {
            try
            {
                var sw = Stopwatch.StartNew();
                // Cleared first so a failed or empty search drops the old CI build from the next
                // merge. A merge started by another source during this fetch also leaves it out.
                EngineGithub = null;
                var client = new HttpClient();
                // The API base address can be overridden through the FLAX_GITHUB_API_URL
                // environment variable.
                client.BaseAddress = new Uri(Environment.GetEnvironmentVariable("FLAX_GITHUB_API_URL") ?? "https://api.github.com");
                client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("AppName", "1.0"));
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // Find the latest successful build from the master branch
                var response = client.GetAsync("/repos/FlaxEngine/FlaxEngine/actions/workflows/cd.yml/runs?per_page=7").Result;
                // A non-success status throws here, and the catch ends the search with
                // EngineGithub still null. The query asks for at most seven runs.
                response.EnsureSuccessStatusCode();
                var runs = JObject.Parse(response.Content.ReadAsStringAsync().Result);
                // Runs are checked in the order returned. The first one that passes the filters
                // and yields at least one recognized artifact wins.
                foreach (var run in (JArray)runs["workflow_runs"])
                {
                    // Filter to master branch and successful runs only
                    if (run["head_branch"]?.ToString() != "master")
                        continue;
                    if (run["status"]?.ToString() != "completed")
                        continue;
                    if (run["conclusion"]?.ToString() != "success")
                        continue;
                    var id = run["id"];
                    response = client.GetAsync($"/repos/FlaxEngine/FlaxEngine/actions/runs/{id}/artifacts").Result;
                    response.EnsureSuccessStatusCode();
                    var builds = JObject.Parse(response.Content.ReadAsStringAsync().Result);

                    // Gather build info
                    List<PackageInfo> packages = new List<PackageInfo>();
                    // Artifacts with no download URL, expired artifacts and unrecognized names are
                    // skipped. A missing size becomes 0.
                    foreach (var build in (JArray)builds["artifacts"])
                    {
                        var url = build["archive_download_url"]?.ToString() ?? string.Empty;
                        if (string.IsNullOrEmpty(url))
                            continue;
                        if (build["expired"]?.Value<bool>() == true)
                            continue;
                        long size = build["size_in_bytes"]?.Value<long>() ?? 0;
                        var name = build["name"]?.ToString() ?? string.Empty;
                        switch (name)
                        {
                        case "Windows-Editor":
                            // Inserted at index 0 so the required editor package is first,
                            // whatever order the artifacts arrive in.
                            packages.Insert(0, new PackageInfo { Name = "Editor", Required = true, TargetPath = "", Url = url, Size = size });
                            break;
                        case "Windows-Game":
                            packages.Add(new PackageInfo { Name = "Windows (target platform)", Default = true, TargetPath = "Source/Platforms/Windows", Url = url, Size = size });
                            break;
                        case "Linux-Game":
                            packages.Add(new PackageInfo { Name = "Linux (target platform)", Default = false, TargetPath = "Source/Platforms/Linux", Url = url, Size = size });
                            break;
                        }
                    }
                    // A run with no recognized artifacts is passed over, and the loop moves on to
                    // the next run.
                    if (packages.Count != 0)
                    {
                        // Version "0.0" keeps GetVersion parsable. In the descending sort it
                        // places this build after any numbered release, such as 1.5.
                        EngineGithub = new VersionInfo
                        {
                            Name = "master branch (daily)",
                            InstallName = "master",
                            Branch = run["head_branch"]?.Value<string>() ?? "master",
                            Commit = run["head_sha"]?.Value<string>() ?? string.Empty,
                            Version = "0.0",
                            Packages = packages.ToArray(),
                        };
                        break;
                    }
                }
                sw.Stop();
                Logger.Instance.Write($"Github info fetched in {sw.ElapsedMilliseconds} ms");
                if (EngineGithub != null)
                    Logger.Instance.Write($"Latest Github build from {EngineGithub.Branch} branch (sha: {EngineGithub.Commit})");
                else
                    Logger.Instance.Write("Couldn't find any valid Github build");
            }
            catch (Exception ex)
            {
                Logger.Instance.Write(ex, "Failed to check for Github updates.");
            }
            // Runs after success or failure, so the merge picks up either the new build or its
            // removal.
            UpdateEngineVersions();
        }

        /// <summary>
        /// Sorts the engine versions by version string.
        /// </summary>
        /// <param name="engineVersions">The engine versions collection.</param>
        private static void SetupEngineVersion(ref VersionInfo[] engineVersions)
        {
            // A null list becomes an empty array, so the merge's AddRange never receives null.
            if (engineVersions == null)
            {
                engineVersions = new VersionInfo[0];
                return;
            }

            // The list is copied, sorted and written back through ref, so the caller's field gets
            // a new array sorted newest first. For example, 1.4, 1.6, 1.5 becomes 1.6, 1.5, 1.4.
            var versions = engineVersions.ToList();
            versions.Sort();
            engineVersions = versions.ToArray();
        }

        /// <summary>
        /// This can be called at the same time from several background tasks. Each merge reads the
        /// three sources and publishes the result under one lock, so a merge of older values
        /// never replaces a newer one.
        /// </summary>
        private void UpdateEngineVersions()
        {
            lock (_versionsLocker)
            {
                // Merge builds from various sources and sorts
                List<VersionInfo> versions = new List<VersionInfo>();
                // Each source is read as it stands at this moment. Entries from different sources
                // are not deduplicated, and List.Sort is unstable, so equal versions may come out
                // in either order.
                versions.AddRange(EngineUser.Versions);
                versions.AddRange(EnginePublic.Versions);
                if (EngineGithub != null)
                    versions.Add(EngineGithub);
                versions.Sort();
                // A new array replaces the old one, so readers never see a half-built list.
                _versions = versions.ToArray();
            }

            // Send event
            try
            {
                // Raised outside the lock, so listeners never run while holding it. Two merges on
                // different threads can raise this event at the same time.
                EngineVersionsUpdated?.Invoke();
            }
            catch (Exception ex)
            {
                Logger.Instance.Write(ex, "Failed to process engine updates info.");
            }
        }

        /// <inheritdoc />
        public override void OnStart()
        {
            // Hooks up logout handling. User versions arrive only through GatherUserEngineInfo,
            // which is not started here.
            UserManager.Instance.UserLogout += OnUserLogout;

            // The two fetches run in parallel on the thread pool. Each one that reaches its merge
            // raises the versions event, and the order between them is not fixed.
            Task.Run(GatherPublicEngineInfo);
            Task.Run(GatherGithubInfo);
        }

        /// <summary>
        /// Clears the user data and merges the versions again, so the user's builds leave the list.
        /// </summary>
        private void OnUserLogout()
        {
            // Clear user provided data
            Logger.Instance.Write("Engine packages data clear on user logout");
            // Replaced with a fresh default object rather than cleared in place. A merge running
            // at the same time reads either the old list or the empty one.
            EngineUser = new EngineInfoUser();
            UpdateEngineVersions();

            // Send event
            try
            {
                EngineUserInfoUpdated?.Invoke();
            }
            catch (Exception ex)
            {
                Logger.Instance.Write(ex, "Failed to process engine updates info.");
            }
        }
    }
}
