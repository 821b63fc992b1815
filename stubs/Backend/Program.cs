// Stand-in for the launcher's backend server and for the GitHub endpoints that the launcher reads:
// servers that can't be had here. It listens on 127.0.0.1 and computes every answer from its data
// folder, read anew on each request:
//  releases/<version>/release.json   a release (name, branch, commit, packages with their folder);
//                                    each package folder is served as a zip
//  launcher/<number>/                the launcher builds; the highest number is the newest
//  github/runs/<id>/run.json         a workflow run; its folders are the run's artifacts
//  anything else                     GET /files/<folder>.zip serves the folder as a zip (samples.zip)
// The frontend's pages under /store (news, store, community, login, the user's profile and logout)
// all get one plain page: the sign-in service is not rebuilt, and its page script calls nothing.
// Usage: Backend.exe [port] [data folder]
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Backend
{
    static class Program
    {
        const string FrontendPage = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Stand-in page</title></head><body><p>A stand-in for the launcher's web pages.</p></body></html>";

        static string _data;
        static string _root;

        static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8585;
            _data = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            _root = "http://127.0.0.1:" + port;
            var listener = new HttpListener();
            listener.Prefixes.Add(_root + "/");
            listener.Start();
            Console.WriteLine("Serving {0} on {1}", _data, _root);
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        static void Handle(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            Console.WriteLine("GET {0}", path);
            if (path == "/launcher/engine")
                Send(context, EngineInfo().ToString());
            else if (path == "/repos/FlaxEngine/FlaxEngine/actions/workflows/cd.yml/runs")
                Send(context, WorkflowRuns(int.TryParse(context.Request.QueryString["per_page"], out var count) ? count : 30).ToString());
            else if (path.StartsWith("/repos/FlaxEngine/FlaxEngine/actions/runs/") && path.EndsWith("/artifacts"))
                Send(context, Artifacts(path.Split('/')[6]).ToString());
            else if (path == "/store" || path.StartsWith("/store/"))
                Send(context, Encoding.UTF8.GetBytes(FrontendPage), "text/html");
            else if (path.StartsWith("/files/") && path.EndsWith(".zip") && FindFolder(path.Substring(7, path.Length - 11)) is string folder)
                Send(context, Zip(folder), "application/zip");
            else
                context.Response.StatusCode = 404;
        }

        static void Send(HttpListenerContext context, string json)
        {
            Send(context, Encoding.UTF8.GetBytes(json), "application/json");
        }

        static void Send(HttpListenerContext context, byte[] data, string type)
        {
            context.Response.ContentType = type;
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// The data folder at the relative path, or null when it is missing or outside the data folder.
        /// </summary>
        static string FindFolder(string relative)
        {
            var folder = Path.GetFullPath(Path.Combine(_data, Uri.UnescapeDataString(relative)));
            return folder.StartsWith(_data + Path.DirectorySeparatorChar) && Directory.Exists(folder) ? folder : null;
        }

        static byte[] Zip(string folder)
        {
            using (var stream = new MemoryStream())
            {
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal))
                    {
                        var entry = zip.CreateEntry(file.Substring(folder.Length + 1).Replace('\\', '/'));
                        entry.LastWriteTime = new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);
                        using (var input = File.OpenRead(file))
                        using (var output = entry.Open())
                            input.CopyTo(output);
                    }
                }
                return stream.ToArray();
            }
        }

        static string FileUrl(string folder)
        {
            return _root + "/files/" + folder.Substring(_data.Length + 1).Replace('\\', '/') + ".zip";
        }

        static JObject EngineInfo()
        {
            var versions = new JArray();
            var releases = Path.Combine(_data, "releases");
            foreach (var folder in Directory.Exists(releases) ? Directory.GetDirectories(releases) : new string[0])
            {
                var release = JObject.Parse(File.ReadAllText(Path.Combine(folder, "release.json")));
                var packages = new JArray();
                foreach (JObject package in (JArray)release["packages"])
                {
                    var packageFolder = Path.Combine(folder, (string)package["folder"]);
                    package.Remove("folder");
                    package["url"] = FileUrl(packageFolder);
                    package["size"] = Zip(packageFolder).Length;
                    packages.Add(package);
                }
                release["version"] = Path.GetFileName(folder);
                release["packages"] = packages;
                versions.Add(release);
            }

            var launcher = new JObject { ["version"] = 0 };
            var launchers = Path.Combine(_data, "launcher");
            var newest = (Directory.Exists(launchers) ? Directory.GetDirectories(launchers) : new string[0])
                .Where(x => int.TryParse(Path.GetFileName(x), out _))
                .OrderByDescending(x => int.Parse(Path.GetFileName(x))).FirstOrDefault();
            if (newest != null)
            {
                launcher["version"] = int.Parse(Path.GetFileName(newest));
                launcher["url"] = FileUrl(newest);
            }
            return new JObject { ["launcher"] = launcher, ["download"] = _root + "/download", ["versions"] = versions };
        }

        static IEnumerable<string> Runs()
        {
            var runs = Path.Combine(_data, "github", "runs");
            return (Directory.Exists(runs) ? Directory.GetDirectories(runs) : new string[0])
                .Where(x => long.TryParse(Path.GetFileName(x), out _))
                .OrderByDescending(x => long.Parse(Path.GetFileName(x)));
        }

        static JObject WorkflowRuns(int count)
        {
            var runs = new JArray();
            foreach (var folder in Runs().Take(count))
            {
                var run = JObject.Parse(File.ReadAllText(Path.Combine(folder, "run.json")));
                run["id"] = long.Parse(Path.GetFileName(folder));
                runs.Add(run);
            }
            // total_count counts only the runs returned here, unlike GitHub, where it counts every
            // run across all pages.
            return new JObject { ["total_count"] = runs.Count, ["workflow_runs"] = runs };
        }

        static JObject Artifacts(string id)
        {
            var artifacts = new JArray();
            // An unknown run id gives an empty list here, where GitHub answers 404.
            var folder = Runs().FirstOrDefault(x => Path.GetFileName(x) == id);
            foreach (var artifact in folder != null ? Directory.GetDirectories(folder) : new string[0])
            {
                // expired is always false here; GitHub sets it true once the artifact's retention
                // has passed.
                artifacts.Add(new JObject
                {
                    ["name"] = Path.GetFileName(artifact),
                    ["size_in_bytes"] = Zip(artifact).Length,
                    ["archive_download_url"] = FileUrl(artifact),
                    ["expired"] = false,
                });
            }
            return new JObject { ["total_count"] = artifacts.Count, ["artifacts"] = artifacts };
        }
    }
}
