// Stand-in for the engine's editor (FlaxEditor.exe) and its build tool (Flax.Build.exe, the same
// program under that name): the engine is a host program, which is not rebuilt here. It does what
// the launcher relies on and exits:
//  -project '<path>'                 writes <path>/Cache/version (major, minor, build of this file's
//                                    version, three little-endian Int32) and records its arguments in
//                                    <path>/Cache/EditorArgs.txt, then stays running for
//                                    FLAX_EDITOR_SECONDS seconds (none when unset), as an open editor;
//  -project '<path>' -genProjectFiles  (editor) or -genproject ... -logfile=<file> (build tool, in the
//                                    project folder): writes a scripts project file into the project
//                                    and a log; exits with 1 when the folder holds no .flaxproj.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace FlaxEditor
{
    static class Program
    {
        static int Main(string[] args)
        {
            var version = FileVersionInfo.GetVersionInfo(typeof(Program).Assembly.Location);
            var logFile = args.FirstOrDefault(x => x.StartsWith("-logfile="));
            if (args.Contains("-genproject"))
                return GenerateProjectFiles(Environment.CurrentDirectory, logFile?.Substring(9).Trim('"', '\''));

            var project = GetProjectPath(args);
            if (project == null || !Directory.Exists(project))
            {
                Console.Error.WriteLine("Missing project folder.");
                return 1;
            }
            if (args.Contains("-genProjectFiles"))
                return GenerateProjectFiles(project, null);

            var cache = Path.Combine(project, "Cache");
            Directory.CreateDirectory(cache);
            using (var writer = new BinaryWriter(File.Create(Path.Combine(cache, "version"))))
            {
                writer.Write(version.FileMajorPart);
                writer.Write(version.FileMinorPart);
                writer.Write(version.FileBuildPart);
            }
            File.WriteAllText(Path.Combine(cache, "EditorArgs.txt"), string.Join(" ", args));
            Console.WriteLine("Flax Editor {0} - '{1}'", version.FileVersion, project);
            System.Threading.Thread.Sleep(int.TryParse(Environment.GetEnvironmentVariable("FLAX_EDITOR_SECONDS"), out var seconds) ? seconds * 1000 : 0);
            return 0;
        }

        /// <summary>
        /// The argument after -project, in single quotes that may hold spaces (or already unquoted).
        /// </summary>
        static string GetProjectPath(string[] args)
        {
            var index = Array.IndexOf(args, "-project");
            if (index == -1 || index + 1 >= args.Length)
                return null;
            var path = args[++index];
            while (path.StartsWith("'") && !(path.Length > 1 && path.EndsWith("'")) && index + 1 < args.Length)
                path += " " + args[++index];
            return path.Trim('\'');
        }

        static int GenerateProjectFiles(string folder, string logFile)
        {
            var log = Path.Combine(folder, logFile ?? "Cache/Intermediate/ProjectFileLog.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(log));
            var project = Directory.GetFiles(folder, "*.flaxproj").FirstOrDefault();
            if (project == null)
            {
                File.WriteAllText(log, "Generating scripts project files in " + folder + "\nError: no project file found.\n");
                return 1;
            }
            var name = Path.GetFileNameWithoutExtension(project);
            var output = Path.Combine(folder, name + ".csproj");
            File.WriteAllText(output, "<Project Sdk=\"Microsoft.NET.Sdk\">\n  <PropertyGroup>\n    <AssemblyName>" + name + "</AssemblyName>\n  </PropertyGroup>\n</Project>\n");
            File.WriteAllText(log, "Generating scripts project files in " + folder + "\nWritten " + output + "\n");
            return 0;
        }
    }
}
