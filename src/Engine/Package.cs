/*
 * Reads and unpacks zip-based content packages. LoadPackage checks the file extension, requires
 * meta.xml and icon.png entries in the archive, builds a Package from the XML fields and copies
 * the icon into a shared cache folder. Extract later reopens the same archive through FilePath and
 * writes its entries under a target folder. Extract skips meta.xml, moves icon.png into Cache, and
 * skips any entry whose resolved path falls outside the target.
 */
using System.IO;
using System.Xml;
using FlaxClient.Utilities;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace FlaxClient.Engine
{
    /// <summary>
    /// The Flax packages utility.
    /// </summary>
    public sealed class Package
    {
        /// <summary>
        /// The packages format extension.
        /// </summary>
        public static string Extension = ".flaxpackage";

        /// <summary>
        /// Gets the icons temporary directory.
        /// </summary>
        public static string IconsTempDirectory = Path.Combine(Constants.CacheFolderPath, "IconsCache");
        
        /// <summary>
        /// The file path.
        /// </summary>
        public string FilePath;

        /// <summary>
        /// The package name.
        /// </summary>
        public string Name;

        /// <summary>
        /// The package type.
        /// </summary>
        public PackageType Type;

        /// <summary>
        /// The package author.
        /// </summary>
        public string Author;

        /// <summary>
        /// The package description.
        /// </summary>
        public string Description;

        /// <summary>
        /// The minimum engine version supported.
        /// </summary>
        public int MinVersionSupported;

        /// <summary>
        /// The icon file path. Loaded on demand.
        /// </summary>
        public string IconTempPath;

        /// <summary>
        /// Returns null for a wrong extension or missing entries. Malformed XML or a missing
        /// required element throws, so callers need their own exception handling.
        /// </summary>
        public static Package LoadPackage(string path)
        {
            // The suffix match is case-sensitive, so a file ending in ".FLAXPACKAGE" is rejected.
            if (!path.EndsWith(Extension))
            {
                Logger.Instance.Write("File " + path + " is not a package.");
                return null;
            }

            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var zip = new ZipFile(fs))
                {
                    var meta = zip.GetEntry("meta.xml");
                    var icon = zip.GetEntry("icon.png");
                    // A package needs both entries; one without an icon is rejected even if its
                    // metadata is valid.
                    if (meta == null || icon == null)
                    {
                        Logger.Instance.Write("Missing meta/icon in package " + path);
                        return null;
                    }

                    // Load meta
                    Stream stream = zip.GetInputStream(meta);
                    var doc = new XmlDocument();
                    doc.Load(stream);
                    // The root must be named Meta. Name, Type, Author and Description are read
                    // without null checks, so a missing element throws NullReferenceException.
                    var root = doc["Meta"];
                    var package = new Package();
                    package.FilePath = path;
                    package.Name = root["Name"].InnerText;
                    // If the text is not a PackageType name, TryParse fails and Type keeps the
                    // enum's default value.
                    System.Enum.TryParse(root["Type"].InnerText, out package.Type);
                    package.Author = root["Author"].InnerText;
                    package.Description = root["Description"].InnerText;
                    // MinVersionSupported is optional; when it is absent or not an integer the
                    // field stays 0.
                    var minVersionSupported = root["MinVersionSupported"];
                    if (minVersionSupported != null && int.TryParse(minVersionSupported.InnerText, out var tmp))
                    {
                        package.MinVersionSupported = tmp;
                    }

                    // Cache icon
                    package.IconTempPath = Path.Combine(IconsTempDirectory, (int)package.Type + "_" + package.Name.GetHashCode() + "_" + package.Author.GetHashCode() + ".png");
                    // The icon file name above joins the numeric type with hash codes of Name and
                    // Author, so loading a package with the same type, name and author again
                    // writes to the same cache file.
                    if (!Directory.Exists(IconsTempDirectory))
                        Directory.CreateDirectory(IconsTempDirectory);
                    stream = zip.GetInputStream(icon);
                    // FileMode.Create overwrites any icon already cached under this name.
                    using (var destinationStream = new FileStream(package.IconTempPath, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        var buffer = new byte[4096];
                        StreamUtils.Copy(stream, destinationStream, buffer);
                    }

                    return package;
                }
            }
        }

        /// <summary>
        /// Reopens the archive from FilePath, so the package file must still exist at the path it
        /// was loaded from.
        /// </summary>
        public void Extract(string targetDirectory)
        {
            Logger.Instance.Write("Extracting package " + ToString() + " to " + targetDirectory + "...");

            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }

            var buffer = new byte[4096];

            // The trailing separator keeps the prefix test below from matching sibling folders.
            // For target C:\P, the entry "../P2/a.txt" resolves to C:\P2\a.txt, which does not
            // start with "C:\P\" and is skipped.
            var targetRoot = Path.GetFullPath(targetDirectory);
            if (!targetRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                targetRoot += Path.DirectorySeparatorChar;

            int files = 0;
            int directories = 0;
            using (var fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var zip = new ZipFile(fs))
                {
                    foreach (ZipEntry entry in zip)
                    {
                        var entryFileName = entry.Name;
                        // The package icon is written to Cache/icon.png inside the target, not to
                        // the root.
                        if (entryFileName == "icon.png")
                        {
                            entryFileName = "Cache/icon.png";
                        }
                        var fullZipToPath = Path.GetFullPath(Path.Combine(targetDirectory, entryFileName));
                        // The comparison ignores case, so the prefix test also passes when the
                        // resolved path differs from the target only in letter case.
                        if (!fullZipToPath.StartsWith(targetRoot, System.StringComparison.OrdinalIgnoreCase))
                        {
                            Logger.Instance.Write("Skipping package entry " + entry.Name + " outside of the target directory.");
                            continue;
                        }
                        // The parent folder is created before the meta.xml check, so even skipped
                        // meta.xml still ensures the target folder exists.
                        var directoryName = Path.GetDirectoryName(fullZipToPath);
                        if (!string.IsNullOrEmpty(directoryName))
                        {
                            Directory.CreateDirectory(directoryName);
                        }

                        // Skip package meta file
                        if (entryFileName == "meta.xml")
                            continue;

                        // Directory entries are only counted; their folders already come from the
                        // GetDirectoryName call above.
                        if (entry.IsFile)
                        {
                            files++;

                            // File.Create overwrites existing files with the same path in the
                            // target.
                            using (Stream inputStream = zip.GetInputStream(entry), outputStream = File.Create(fullZipToPath))
                            {
                                StreamUtils.Copy(inputStream, outputStream, buffer);
                            }
                        }
                        else
                        {
                            directories++;
                        }
                    }
                }
            }

            Logger.Instance.Write("Extracting done! Files: {0}, Directories: {1}", files, directories);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Prints the type first, for example "Package ProjectTemplate 'Basic' by Someone".
            return string.Format("Package {2} '{0}' by {1}", Name, Author, Type);
        }
    }
}
