/*
 * Tests the launcher's building blocks directly, without its window: job chains and cancelling,
 * the versions and projects registries, matching installed engines to update info, merging update
 * sources, loading projects and packages, stream serialization, Vector3 parsing, the JSON contract
 * resolver and the crash report. Most tests create their own manager instead of using the shared
 * Instance; tests that write the registry files in Constants.CacheFolderPath run inside
 * KeepingRegistries, which restores those files afterwards. Engine folders come from the stub
 * server's data through Engine, which can also mark a copy with a branch and a commit.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using FlaxClient.CrashReporting;
using FlaxClient.CrashReporting.SystemInfo;
using FlaxClient.Engine;
using FlaxClient.Engine.Jobs;
using FlaxClient.Utilities;
using Newtonsoft.Json;
using Xunit;

namespace FlaxClient.Tests
{
    /// <summary>
    /// The rules that the jobs rest on: job chains and the queue, the registries, the update matching and merge,
    /// projects and packages loading, the file formats and the crash report.
    /// </summary>
    [Collection("Launcher")]
    public class RulesTests
    {
        private readonly LauncherFixture _launcher;

        public RulesTests(LauncherFixture launcher)
        {
            _launcher = launcher;
        }

        /// <summary>
        /// A job that records that it ran and, when asked to, fails with an IOException so the
        /// chain tests can see which jobs were skipped.
        /// </summary>
        private sealed class Step : Job
        {
            private readonly bool _throws;
            /// <summary>
            /// Set at the start of Do, so it is true even for a step that then throws.
            /// </summary>
            public bool Ran;

            public Step(string name, bool throws = false) : base(name)
            {
                _throws = throws;
            }

            protected override void Do()
            {
                Ran = true;
                if (_throws)
                    throw new IOException("Step failed");
            }
        }

        private string Engine(string build, string branch = null, string commit = null)
        {
            var engine = Path.Combine(Temp.Folder("engine"), "Flax");
            Temp.CopyFolder(Path.Combine(_launcher.Server.Data, build), engine);
            // Saving a ProjectInfo with a branch and a commit into Flax.flaxproj turns the copy
            // into a branch build, which is then matched by branch instead of by release.
            if (branch != null)
                new ProjectInfo { Name = "Flax", ProjectPath = Path.Combine(engine, "Flax.flaxproj"), Branch = branch, Commit = commit }.Save();
            return engine;
        }

        /// <summary>
        /// Runs the action and puts the launcher's registry files back as they were.
        /// </summary>
        private static void KeepingRegistries(Action action)
        {
            // The three registry files the managers read and write; a file that did not exist is
            // deleted again afterwards.
            var files = new[] { "Versions.txt", "VersionsData.txt", "Projects.txt" }.Select(x => Path.Combine(Constants.CacheFolderPath, x)).ToArray();
            var saved = files.Select(x => File.Exists(x) ? File.ReadAllBytes(x) : null).ToArray();
            try
            {
                action();
            }
            finally
            {
                // Restoring runs in finally, so a failed assertion inside the action still leaves
                // the shared registries as they were.
                for (int i = 0; i < files.Length; i++)
                {
                    if (saved[i] != null)
                        File.WriteAllBytes(files[i], saved[i]);
                    else
                        File.Delete(files[i]);
                }
            }
        }

        [Fact]
        public void AFailedJobCancelsTheRestOfItsChain()
        {
            var manager = new JobsManager();
            var ended = new ConcurrentQueue<string>();
            // JobEnd fires for every job in the chain, including the cancelled ones, in chain
            // order.
            manager.JobEnd += job => ended.Enqueue(job.Name);
            var steps = new[] { new Step("first"), new Step("failing", true), new Step("next"), new Step("last") };
            manager.RunSequence(steps.Cast<Job>().ToList());
            Wait.Until(() => ended.Count == 4, "the chain");
            // The failing step ran and threw, so the two steps after it never run and are marked
            // cancelled; the failed step itself is not marked cancelled.
            Assert.Equal(new[] { true, true, false, false }, steps.Select(x => x.Ran));
            Assert.Equal(new[] { false, false, true, true }, steps.Select(x => x.IsCancelled));
            Assert.Equal(steps.Select(x => x.Name), ended);
        }

        [Fact]
        public void CancelStopsTheActiveJobAndDropsTheQueuedOnes()
        {
            var manager = new JobsManager();
            var progress = new ConcurrentQueue<float>();
            manager.JobProgress += (job, value) => progress.Enqueue(value);
            var after = new Step("after");
            // The wait job reports progress while it runs, which shows that the chain has started
            // before Cancel is called.
            manager.RunSequence(new List<Job> { new WaitJob("wait", 10000), after });
            Wait.Until(() => progress.Count != 0, "the wait to progress");
            var time = Stopwatch.StartNew();
            manager.Cancel();
            // Cancel has to stop the running wait job promptly instead of waiting for it to
            // finish.
            Assert.True(time.Elapsed.TotalSeconds < 2);
            Assert.False(manager.IsRunning);
            Assert.False(after.Ran);
            Assert.True(after.IsCancelled);

            var single = new Step("single") { NextJob = new Step("other") };
            // Run takes a single job and clears its NextJob, so "other" is never queued.
            manager.Run(single);
            Assert.Null(single.NextJob);
            Wait.Until(() => single.Ran, "the single job");
            // An empty sequence is rejected with the same exception type as a null job.
            Assert.Throws<ArgumentNullException>(() => manager.RunSequence(new List<Job>()));
            Assert.Throws<ArgumentNullException>(() => manager.Run(null));
        }

        [Fact]
        public void AFailedUpdateStillClearsIsUpdating()
        {
            var version = EngineTests.Install(_launcher, "1.5.6200", 0);
            try
            {
                var good = version.VersionInfo;
                // The package URL does not exist on the server, so the download fails.
                version.VersionInfo = new UpdateManager.VersionInfo
                {
                    Name = good.Name,
                    Version = good.Version,
                    Packages = new[] { new UpdateManager.PackageInfo { Name = "Editor", Required = true, TargetPath = "", Url = _launcher.Server.Url + "/files/missing.zip" } },
                };
                _launcher.UI(() => version.Update());
                // IsUpdating is already true when Update returns on the UI thread.
                Assert.True(version.IsUpdating);
                Wait.Until(() => !version.IsUpdating && !JobsManager.Instance.IsRunning, "the failed update to end");
                // After the failure the installed version is unchanged, and IsUpdating is cleared.
                Assert.Equal(new Version(1, 5, 6200), version.Version);
            }
            finally
            {
                EngineTests.Remove(_launcher, version);
            }
        }

        [Fact]
        public void VersionsRegistryKeepsTheDefaultTheFoldersAndTheStartupArgs()
        {
            KeepingRegistries(() =>
            {
                var older = Engine("releases/1.4.6100/Editor");
                var newer = Engine("releases/1.5.6300/Editor");
                var cache = Constants.CacheFolderPath;
                // The default index 2 counts the missing folder: 0 is older, 1 is
                // "/missing/engine" and 2 is newer.
                File.WriteAllLines(Path.Combine(cache, "Versions.txt"), new[] { "2", older, "/missing/engine", newer });
                // Folders are matched regardless of case, so the upper-cased newer folder gets
                // "-x"; the "unknown" key given for older is ignored.
                File.WriteAllLines(Path.Combine(cache, "VersionsData.txt"), new[] { newer.ToUpperInvariant(), "cmd-args", "-x", older, "unknown", "value" });
                var manager = new VersionsManager();
                manager.LoadRegistry();
                // The missing folder is dropped, and the versions are listed newest first.
                Assert.Equal(new[] { newer, older }, manager.Versions.Select(x => x.RootFolder));
                Assert.Equal(newer, manager.CurrentVersion.RootFolder);
                Assert.Equal("-x", manager.CurrentVersion.StartupArgs);
                Assert.Null(manager.Versions[1].StartupArgs);

                manager.CurrentVersion = manager.Versions[1];
                // Changing CurrentVersion saves at once: index 1 now points at older in the
                // rewritten list.
                Assert.Equal(new[] { "1", newer, older }, File.ReadAllLines(Path.Combine(cache, "Versions.txt")));
                // VersionsData.txt is rewritten with the folder as stored and only the known key.
                Assert.Equal(new[] { newer, "cmd-args", "-x" }, File.ReadAllLines(Path.Combine(cache, "VersionsData.txt")));
                manager.Versions[0].StartupArgs = " ";
                manager.SaveRegistry();
                // Whitespace-only arguments count as none, and with no arguments left the file is
                // deleted.
                Assert.False(File.Exists(Path.Combine(cache, "VersionsData.txt")));

                // The trailing "extra" line leaves a key with no value, and then none of the
                // file's arguments are loaded.
                File.WriteAllLines(Path.Combine(cache, "VersionsData.txt"), new[] { newer, "cmd-args", "-x", "extra" });
                manager = new VersionsManager();
                manager.LoadRegistry();
                Assert.All(manager.Versions, x => Assert.Null(x.StartupArgs));
            });
        }

        [Fact]
        public void UpdatesMatchTheReleaseOrTheBranchAndSkipDevBuilds()
        {
            KeepingRegistries(() =>
            {
                var manager = new VersionsManager();
                // Version 1.5.6200 is matched to the newest release of its 1.5 line, 1.5.6300, so
                // it has an update.
                var older = manager.CheckNewEngineVersion(Engine("releases/1.5.6200/Editor"));
                // 1.4.6100 is already the newest 1.4 release, so it gets its own info and no
                // update.
                var other = manager.CheckNewEngineVersion(Engine("releases/1.4.6100/Editor"));
                // A branch build with commit "0ld" is matched to the GitHub build, whose commit
                // differs, so it shows version "0.0" with an update.
                var nightly = manager.CheckNewEngineVersion(Engine("github/runs/1001/Windows-Editor", "master", "0ld"));
                var devFolder = Engine("releases/1.4.6100/Editor");
                // A GenerateProjectFiles.bat in the engine folder marks a source build, and such
                // builds get no update info.
                File.WriteAllText(Path.Combine(devFolder, "GenerateProjectFiles.bat"), string.Empty);
                var dev = manager.CheckNewEngineVersion(devFolder);

                Assert.Equal("1.5.6300", older.VersionInfo.Version);
                Assert.True(older.HasUpdate);
                Assert.Equal("1.4.6100", other.VersionInfo.Version);
                Assert.False(other.HasUpdate);
                Assert.Equal("0.0", nightly.VersionInfo.Version);
                Assert.True(nightly.HasUpdate);
                Assert.Null(dev.VersionInfo);
                Assert.Same(other, manager.FindVersionByInfo(other.VersionInfo));
                // Checking a folder that is already registered returns the existing entry.
                Assert.Same(older, manager.CheckNewEngineVersion(older.RootFolder));
                Assert.Null(manager.CheckNewEngineVersion(Temp.Folder("no-engine")));
            });
        }

        [Fact]
        public void UpdateManagerMergesTheSourcesNewestFirst()
        {
            var manager = new UpdateManager();
            manager.GatherPublicEngineInfo();
            // Public releases are sorted newest first, and the public info also carries the
            // launcher update version.
            Assert.Equal(new[] { "1.5.6300", "1.5.6200", "1.4.6100" }, manager.EnginePublic.Versions.Select(x => x.Version));
            Assert.Equal(33, manager.EnginePublic.Launcher.Version);

            manager.GatherGithubInfo();
            Assert.Equal("4f2c1e9a7b", manager.EngineGithub.Commit);
            Assert.Equal("Editor", manager.EngineGithub.Packages[0].Name);
            Assert.Equal(3, manager.EngineGithub.Packages.Length);
            Assert.True(manager.EngineGithub.Packages[0].Required);

            manager.GatherUserEngineInfo("{ \"username\": \"Ann\", \"versions\": [ { \"name\": \"1.2\", \"version\": \"1.2.6000\" }, { \"name\": \"1.5\", \"version\": \"1.5.6300\" } ] }");
            // The merged list keeps both copies of 1.5.6300 (public and user) and puts the GitHub
            // build's "0.0" last.
            Assert.Equal(new[] { "1.5.6300", "1.5.6300", "1.5.6200", "1.4.6100", "1.2.6000", "0.0" }, manager.Versions.Select(x => x.Version));
            Assert.Equal("1.5.6300", manager.NewestVersion.Version);

            // Unparsable user info is ignored, and the earlier user info stays.
            manager.GatherUserEngineInfo("{ broken");
            Assert.Equal("Ann", manager.EngineUser.Username);

            var a = new UpdateManager.VersionInfo { Version = "1.5.6100", Branch = "b" };
            // IsEqualRelease compares the major and minor numbers and the branch but not the build
            // number: 1.5.6100 and 1.5.6200 on branch "b" match.
            Assert.True(a.IsEqualRelease(new UpdateManager.VersionInfo { Version = "1.5.6200", Branch = "b" }));
            Assert.False(a.IsEqualRelease(new UpdateManager.VersionInfo { Version = "1.5.6100", Branch = "c" }));
            Assert.False(a.IsEqualRelease(new UpdateManager.VersionInfo { Version = "1.6.6100", Branch = "b" }));
        }

        [Fact]
        public void ProjectsRegistryDropsMissingFoldersAndSortsByName()
        {
            KeepingRegistries(() =>
            {
                var beta = ProjectsTests.MakeProject("beta");
                var alpha = ProjectsTests.MakeProject("Alpha");
                var path = Path.Combine(Constants.CacheFolderPath, "Projects.txt");
                // The registry holds a duplicate and a missing folder, and it is written in
                // UTF-16.
                File.WriteAllLines(path, new[] { beta, "/missing/project", alpha, beta }, Encoding.Unicode);
                var manager = new ProjectsManager();
                manager.LoadRegistry();
                // Loading drops the missing folder, keeps one entry per folder and sorts the
                // projects by name.
                Assert.Equal(new[] { "Alpha", "beta" }, manager.Projects.Select(x => x.Name));
                Assert.Same(manager.Projects[0], manager.CheckProject(alpha));
                Assert.Null(manager.CheckProject(Temp.Folder("empty")));
                // Creating a project with no template returns null.
                Assert.Null(manager.CreateProject(null, "Name", Temp.Folder("new")));
                manager.SaveRegistry();
                // Saving writes the remaining folders in the sorted order.
                Assert.Equal(new[] { alpha, beta }, File.ReadAllLines(path, Encoding.Unicode));
            });
        }

        [Fact]
        public void ProjectLoadRefusesAmbiguousOrNamelessProjectsAndShortVersionFiles()
        {
            var two = ProjectsTests.MakeProject("Two");
            // A second .flaxproj in the same folder makes it ambiguous, so Load refuses the
            // folder.
            File.WriteAllText(Path.Combine(two, "Second.flaxproj"), "{ \"Name\": \"Second\" }");
            Assert.Null(Project.Load(two));

            var nameless = Temp.Folder("nameless");
            File.WriteAllText(Path.Combine(nameless, "Project.xml"), "<Project><DefaultSceneId>1</DefaultSceneId></Project>");
            Assert.Null(Project.Load(nameless));
            Assert.Null(Project.Load(Path.Combine(nameless, "missing")));

            var shortVersion = ProjectsTests.MakeProject("Short");
            Directory.CreateDirectory(Path.Combine(shortVersion, "Cache"));
            // A version file too short to read leaves LastOpenedVersion null, but the project
            // still loads.
            File.WriteAllBytes(Path.Combine(shortVersion, "Cache", "version"), new byte[8]);
            var project = Project.Load(shortVersion);
            Assert.Equal("Short", project.Name);
            Assert.Null(project.LastOpenedVersion);
        }

        [Fact]
        public void ProjectInfoKeepsItsFieldsAndNotItsPaths()
        {
            var folder = Temp.Folder("info");
            var info = new ProjectInfo { Name = "Game", Version = new Version(1, 2), ProjectPath = Path.Combine(folder, "Game.flaxproj"), ProjectFolderPath = folder, EngineNickname = "custom", MinEngineVersion = new Version(1, 5) };
            info.DefaultSceneSpawn.Position = new Vector3(1, 2, 3);
            info.Save();
            var text = File.ReadAllText(info.ProjectPath);
            // Neither the project path nor the folder is written into the file; the folder is
            // taken from the file's location when it is loaded.
            Assert.DoesNotContain("ProjectPath", text);
            Assert.DoesNotContain(folder, text);
            var loaded = ProjectInfo.Load(info.ProjectPath);
            Assert.Equal(new Version(1, 2), loaded.Version);
            Assert.Equal("custom", loaded.EngineNickname);
            Assert.Equal(3, loaded.DefaultSceneSpawn.Position.Z);
            Assert.Equal(folder, loaded.ProjectFolderPath);

            // A project created in a folder with no project file gets one named after it
            var created = Project.Create(Temp.Folder("bare"), "Bare");
            Assert.True(File.Exists(Path.Combine(created.Info.ProjectFolderPath, "Bare.flaxproj")));
        }

        [Fact]
        public void PackagesLoadWithMetaAndIconAndExtractOnlyInsideTheTarget()
        {
            var folder = Temp.Folder("packages");
            Assert.Null(Package.LoadPackage(Path.Combine(folder, "content.zip")));
            var noIcon = Path.Combine(folder, "NoIcon.flaxpackage");
            using (var zip = ZipFile.Open(noIcon, ZipArchiveMode.Create))
                zip.CreateEntry("meta.xml");
            Assert.Null(Package.LoadPackage(noIcon));

            // One entry tries to climb out of the target with "../"; extraction has to write only
            // the entry inside the target.
            var package = Package.LoadPackage(LibraryTests.MakePackage(Path.Combine(folder, "Evil.flaxpackage"), "Evil", "Model", "../outside.txt", "x", "Content/inside.txt", "y"));
            Assert.Equal(PackageType.Unknown, package.Type);
            var target = Path.Combine(folder, "Target");
            package.Extract(target);
            Assert.Equal("y", File.ReadAllText(Path.Combine(target, "Content", "inside.txt")));
            // The package's icon is placed in Cache/icon.png, and meta.xml is not extracted.
            Assert.True(File.Exists(Path.Combine(target, "Cache", "icon.png")));
            Assert.False(File.Exists(Path.Combine(target, "meta.xml")));
            Assert.False(File.Exists(Path.Combine(folder, "outside.txt")));
        }

        [Fact]
        public void SerializationRoundTrips()
        {
            var guids = new[] { Guid.NewGuid(), Guid.NewGuid() };
            var date = new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc);
            var stream = new MemoryStream();
            stream.WriteUTF8("zażółć");
            // This string is written and read with the same extra argument, 10, and has to come
            // back the same.
            stream.WriteUTF8("shifted é", 10);
            // A null string reads back as an empty string.
            stream.WriteUTF8(null);
            stream.Write(true);
            stream.Write((short)-2);
            stream.Write(-3);
            stream.Write(4L);
            stream.Write(1.5f);
            stream.Write(new[] { 2.5f, 3.5f });
            stream.Write(6.25);
            stream.Write(date);
            stream.Write(guids);
            stream.Write(new Guid[0]);
            stream.Write(TimeSpan.FromSeconds(1.5));
            stream.WriteText("text");
            stream.Position = 0;
            Assert.Equal("zażółć", stream.ReadStringUTF8());
            Assert.Equal("shifted é", stream.ReadStringUTF8(10));
            Assert.Equal(string.Empty, stream.ReadStringUTF8());
            Assert.True(stream.ReadBool());
            Assert.Equal(-2, stream.ReadShort());
            Assert.Equal(-3, stream.ReadInt());
            Assert.Equal(4L, stream.ReadLong());
            Assert.Equal(1.5f, stream.ReadFloat());
            Assert.Equal(new[] { 2.5f, 3.5f }, stream.ReadFloats(2));
            Assert.Equal(6.25, stream.ReadDouble());
            Assert.Equal(date, stream.ReadDateTime());
            Assert.Equal(DateTimeKind.Utc, date.Kind);
            Assert.Equal(guids, stream.ReadGuids());
            Assert.Empty(stream.ReadGuids());
            // A TimeSpan is written as its ticks: 1.5 seconds is 15,000,000 ticks of 100 ns.
            Assert.Equal(15000000L, stream.ReadLong());
            Assert.Equal("text", stream.ReadText(100));

            // A stream that gives a few bytes per read, as a network one may
            var trickle = new TrickleStream(stream.ToArray());
            Assert.Equal("zażółć", trickle.ReadStringUTF8());
            Assert.Equal("shifted é", trickle.ReadStringUTF8(10));
        }

        private sealed class TrickleStream : MemoryStream
        {
            public TrickleStream(byte[] bytes) : base(bytes) { }
            public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 3));
        }

        private static XmlElement Xml(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            return document.DocumentElement;
        }

        [Fact]
        public void Vector3ParsesCommaOrDotAndLeavesMissingComponentsAtZero()
        {
            // Both comma and dot decimals are accepted, and the missing Y stays 0.
            Assert.True(Vector3.TryParse(Xml("<V><X>1,5</X><Z>-2.25</Z></V>"), out var value));
            Assert.Equal(1.5f, value.X);
            Assert.Equal(0, value.Y);
            Assert.Equal(-2.25f, value.Z);
            // An unparsable component makes TryParse fail, but components parsed before it keep
            // their values.
            Assert.False(Vector3.TryParse(Xml("<V><X>1</X><Y>abc</Y></V>"), out value));
            Assert.Equal(1, value.X);
            // IsZero allows a small tolerance: components of 1e-7 and -5e-7 count as zero, while
            // 2e-6 does not.
            Assert.True(new Vector3(1e-7f, 0, -5e-7f).IsZero);
            Assert.False(new Vector3(2e-6f, 0, 0).IsZero);
        }

        /// <summary>
        /// One member for each case the contract resolver decides: public or private, marked or
        /// unmarked, and writable or read-only.
        /// </summary>
        private class Members
        {
            public int PublicField = 1;
            private int _hidden = 2;
            [Serialize] private int _shown = 3;
            [NoSerialize] public int Excluded = 4;
            [Serialize, NoSerialize] private int _both = 5;
            [NonSerialized] public int NotSerialized = 6;
            public int ReadWrite { get; set; } = 7;
            public int ReadOnly => 8;
            public int PrivateSetter { get; private set; } = 9;
            [Serialize] public int ShownSetter { get; private set; } = 10;
        }

        [Fact]
        public void ContractResolverTakesPublicMembersAndMarkedOnes()
        {
            var json = JsonConvert.SerializeObject(new Members(), new JsonSerializerSettings { ContractResolver = new ExtendedDefaultContractResolver() });
            // The members kept are the public field, private members marked [Serialize] and
            // properties that are public and writable or marked; NoSerialize wins over Serialize,
            // and NonSerialized, read-only and private-setter members are left out.
            Assert.Equal("{\"PublicField\":1,\"_shown\":3,\"ReadWrite\":7,\"ShownSetter\":10}", json);
        }

        [Fact]
        public void CrashReportHasTheGeneralExceptionAndSystemSections()
        {
            Exception exception;
            try
            {
                throw new InvalidOperationException("Outer problem", new IOException("Inner problem"));
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            var report = new ExceptionReportGenerator(new ExceptionReportInfo(exception, true)).CreateCrashReport().ToString();
            // The report has to contain each of these texts, in this order; "Machine" has to stand
            // on a line of its own.
            var sections = new[] { "[General Info]", "[Exception Info]", "Top-level Exception", "Message:     Outer problem", "Stack Trace:", "Inner Exception 1", "Message:     Inner problem", "[System Info]", "Operating System", Environment.NewLine + "Machine" + Environment.NewLine };
            var positions = sections.Select(x => report.IndexOf(x, StringComparison.Ordinal)).ToArray();
            Assert.DoesNotContain(-1, positions);
            Assert.Equal(positions.OrderBy(x => x), positions);

            // A report built with false has an "[Error Info]" section holding just the message,
            // and no exception sections.
            report = new ExceptionReportGenerator(new ExceptionReportInfo(new Exception("Just a message"), false)).CreateCrashReport().ToString();
            Assert.Contains("[Error Info]" + Environment.NewLine + Environment.NewLine + "Just a message", report);
            Assert.DoesNotContain("Top-level Exception", report);

            var result = new SysInfoResult("Machine");
            var child = new SysInfoResult("Machine");
            child.AddNode("Model = X");
            child.AddNode("Other = Y");
            child.AddNode("UserName = Z");
            result.AddChildren(new[] { child });
            // Filter keeps only nodes whose names are in the list, in their original order, and
            // drops "Other".
            Assert.Equal(new[] { "Model = X", "UserName = Z" }, result.Filter(new[] { "UserName", "Model" }).ChildResults[0].Nodes);
        }
    }
}
