// Stand-in for part of the Squirrel.Windows package (not served here): one line of a RELEASES
// list. Written from the program's needs only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Squirrel
{
    /// <summary>
    /// One release of a RELEASES list: "SHA1 filename size", e.g.
    /// "0123...abcd Garroza-1.2.3-full.nupkg 123456".
    /// </summary>
    public class ReleaseEntry
    {
        private static readonly Regex LineRegex = new Regex(@"^([0-9a-fA-F]{40})\s+(\S+)\s+(\d+)\s*$");
        private static readonly Regex VersionRegex = new Regex(@"-(\d+(?:\.\d+){1,3})-(full|delta)\.nupkg$", RegexOptions.IgnoreCase);

        public string SHA1 { get; private set; }
        public string Filename { get; private set; }
        public long Filesize { get; private set; }
        public Version Version { get; private set; }
        public bool IsDelta { get; private set; }

        /// <summary>
        /// Null for a line that isn't a release (blank, or a file name without a version).
        /// </summary>
        public static ReleaseEntry ParseReleaseEntry(string line)
        {
            var match = LineRegex.Match(line ?? string.Empty);
            if (!match.Success)
            {
                return null;
            }

            var filename = match.Groups[2].Value;
            var version = VersionRegex.Match(filename);
            if (!version.Success)
            {
                return null;
            }

            return new ReleaseEntry
            {
                SHA1 = match.Groups[1].Value.ToUpperInvariant(),
                Filename = filename,
                Filesize = long.Parse(match.Groups[3].Value),
                Version = Version.Parse(version.Groups[1].Value),
                IsDelta = string.Equals(version.Groups[2].Value, "delta", StringComparison.OrdinalIgnoreCase)
            };
        }

        /// <summary>
        /// The releases of a RELEASES file; lines that aren't releases are skipped.
        /// </summary>
        public static List<ReleaseEntry> ParseReleaseFile(string path)
        {
            return File.ReadAllLines(path).Select(ParseReleaseEntry).Where(x => x != null).ToList();
        }
    }

    /// <summary>
    /// What CheckForUpdate found.
    /// </summary>
    public class UpdateInfo
    {
        /// <summary>
        /// The version of the app folder the program runs in; null when it doesn't run from one.
        /// </summary>
        public Version CurrentlyInstalledVersion { get; internal set; }

        /// <summary>
        /// The newest full release of the feed, or null when the feed lists none.
        /// </summary>
        public ReleaseEntry FutureReleaseEntry { get; internal set; }

        /// <summary>
        /// The newest full release when it is newer than the installed one (any when nothing is
        /// installed), otherwise empty.
        /// </summary>
        public List<ReleaseEntry> ReleasesToApply { get; internal set; } = new List<ReleaseEntry>();
    }
}
