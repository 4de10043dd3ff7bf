// Stand-in for the Squirrel.Windows package (not served here). Own code written from the
// program's calls: it reads a release folder (a RELEASES list of "SHA1 filename size" lines and
// the full nupkg packages it names), installs a release as RootAppDirectory\app-<version> and
// restarts the app from the newest app folder. No delta packages, no web feeds, no shortcuts.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Squirrel
{
    /// <summary>
    /// Finds and applies releases from a release folder.
    /// </summary>
    public class UpdateManager : IDisposable
    {
        private static readonly Regex AppFolderRegex = new Regex(@"^app-(\d+(?:\.\d+){1,3})$", RegexOptions.IgnoreCase);

        private readonly string _releasesFolder;

        /// <summary>
        /// urlOrPath is the release folder; a relative one is taken from RootAppDirectory, which
        /// stays the same before and after an update. RootAppDirectory is rootDirectory (default
        /// %LOCALAPPDATA%) joined with applicationName (default: the program's name) when either is
        /// given; else the folder above the app-x.y.z folder the program runs in, or the program's
        /// own folder when it runs from none (not installed), so that RootAppDirectory\Garroza.exe
        /// is there to start.
        /// </summary>
        public UpdateManager(string urlOrPath, string applicationName = null, string rootDirectory = null)
        {
            RootAppDirectory = rootDirectory == null && applicationName == null
                ? GetDefaultRoot()
                : Path.Combine(rootDirectory ?? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    applicationName ?? GetApplicationName());
            _releasesFolder = Path.Combine(RootAppDirectory, urlOrPath ?? string.Empty);
        }

        /// <summary>
        /// The folder that holds the app-x.y.z folders.
        /// </summary>
        public string RootAppDirectory { get; }

        /// <summary>
        /// The version of the app-x.y.z folder the program (or the given executable) runs from; null
        /// when it isn't in one, e.g. a build run from its output folder.
        /// </summary>
        public Version CurrentlyInstalledVersion(string executable = null)
        {
            var folder = executable == null ? AppDomain.CurrentDomain.BaseDirectory : Path.GetDirectoryName(Path.GetFullPath(executable));
            return GetAppFolderVersion(folder);
        }

        /// <summary>
        /// Reads the folder's RELEASES list; throws when it can't be read.
        /// </summary>
        public Task<UpdateInfo> CheckForUpdate()
        {
            return Task.Run(() =>
            {
                var releases = ReleaseEntry.ParseReleaseFile(Path.Combine(_releasesFolder, "RELEASES"));
                var newest = releases.Where(x => !x.IsDelta).OrderByDescending(x => x.Version).FirstOrDefault();
                var installed = CurrentlyInstalledVersion();

                var info = new UpdateInfo { CurrentlyInstalledVersion = installed, FutureReleaseEntry = newest };
                if (newest != null && (installed == null || newest.Version > installed))
                {
                    info.ReleasesToApply.Add(newest);
                }

                return info;
            });
        }

        /// <summary>
        /// Checks the newest release to apply against its size and SHA1 and extracts the package's
        /// lib/&lt;framework&gt;/ files into RootAppDirectory\app-&lt;version&gt;, replacing an
        /// earlier copy of that folder. Returns that folder, or null when there is nothing to apply.
        /// </summary>
        public Task<string> ApplyReleases(UpdateInfo updateInfo)
        {
            return Task.Run(() =>
            {
                var release = updateInfo?.ReleasesToApply.OrderByDescending(x => x.Version).FirstOrDefault();
                if (release == null)
                {
                    return null;
                }

                var package = Path.Combine(_releasesFolder, release.Filename);
                CheckPackage(package, release);

                var target = Path.Combine(RootAppDirectory, "app-" + release.Version);
                if (Directory.Exists(target))
                {
                    Directory.Delete(target, true);
                }
                Directory.CreateDirectory(target);
                var targetRoot = Path.GetFullPath(target) + Path.DirectorySeparatorChar;

                using (var zip = ZipFile.OpenRead(package))
                {
                    foreach (var entry in zip.Entries)
                    {
                        // lib/<framework>/<relative path>; folders end with '/' and have no name.
                        var parts = entry.FullName.Replace('\\', '/').Split(new[] { '/' }, 3);
                        if (parts.Length < 3 || !string.Equals(parts[0], "lib", StringComparison.OrdinalIgnoreCase) || entry.Name.Length == 0)
                        {
                            continue;
                        }

                        var path = Path.GetFullPath(Path.Combine(target, Uri.UnescapeDataString(parts[2]).Replace('/', Path.DirectorySeparatorChar)));
                        if (!path.StartsWith(targetRoot, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        entry.ExtractToFile(path, true);
                    }
                }

                return target;
            });
        }

        /// <summary>
        /// Starts exeToStart (a file name; default the running program's) from the newest
        /// app-x.y.z folder, or from the program's own folder when there is none, once this process
        /// has ended, with the given arguments; then ends this process.
        /// </summary>
        public static void RestartApp(string exeToStart = null, string arguments = null)
        {
            var exeName = exeToStart ?? Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
            var current = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            var root = GetDefaultRoot();

            var newest = Directory.Exists(root)
                ? Directory.GetDirectories(root, "app-*")
                    .Where(x => GetAppFolderVersion(x) != null && File.Exists(Path.Combine(x, exeName)))
                    .OrderByDescending(GetAppFolderVersion)
                    .FirstOrDefault()
                : null;
            var exe = Path.Combine(newest ?? current, exeName);

            // The new copy must start only after this one has ended, as it would otherwise find
            // this one's single-instance mutex and quit.
            var command = $"Wait-Process -Id {Process.GetCurrentProcess().Id} -ErrorAction SilentlyContinue; " +
                          $"Start-Process -FilePath {Quote(exe)} -WorkingDirectory {Quote(Path.GetDirectoryName(exe))}" +
                          (string.IsNullOrEmpty(arguments) ? string.Empty : $" -ArgumentList {Quote(arguments)}");
            Process.Start(new ProcessStartInfo("powershell.exe", $"-NoProfile -NonInteractive -WindowStyle Hidden -Command \"{command}\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            });

            Environment.Exit(0);
        }

        public void Dispose()
        {
        }

        private static string Quote(string value) => "'" + value.Replace("'", "''") + "'";

        private static void CheckPackage(string package, ReleaseEntry release)
        {
            var file = new FileInfo(package);
            if (!file.Exists || file.Length != release.Filesize)
            {
                throw new InvalidDataException($"Package {release.Filename} is missing or has the wrong size");
            }

            using (var stream = file.OpenRead())
            using (var sha1 = System.Security.Cryptography.SHA1.Create())
            {
                var hash = BitConverter.ToString(sha1.ComputeHash(stream)).Replace("-", string.Empty);
                if (!string.Equals(hash, release.SHA1, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidDataException($"Package {release.Filename} has the wrong SHA1");
                }
            }
        }

        private static Version GetAppFolderVersion(string folder)
        {
            var match = AppFolderRegex.Match(Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)));
            return match.Success ? Version.Parse(match.Groups[1].Value) : null;
        }

        private static string GetDefaultRoot()
        {
            var current = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return GetAppFolderVersion(current) != null ? Path.GetDirectoryName(current) : current;
        }

        private static string GetApplicationName()
        {
            var current = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (GetAppFolderVersion(current) != null)
            {
                return Path.GetFileName(Path.GetDirectoryName(current));
            }

            return Assembly.GetEntryAssembly()?.GetName().Name ?? Process.GetCurrentProcess().ProcessName;
        }
    }
}
