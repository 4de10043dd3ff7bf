/*
 * Collects the tasks that carry an icon address from the cached projects and groups them by
 * address. For each address it keeps one file in the application's Favicons folder, downloading
 * through WebService.DownloadFile only when that file is missing. The hash-based name lets a later
 * run find an earlier download.
 */
using Ralleza.Windows.Models;
using Serilog;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Ralleza.Windows.Core.Services
{
    /// <summary>
    /// Local copies of the tasks' favicons.
    /// </summary>
    public static class NoteService
    {
        /// <summary>
        /// Downloads each task IconUrl once into the Favicons folder (named by the URL's hash) and
        /// sets the tasks' FaviconPath to it. An icon that can't be had leaves FaviconPath as it is.
        /// </summary>
        public static async Task UpdateFavicons(ProjectsInfoModel projects)
        {
            try
            {
                // Null Projects or Notes give a null list through ?., which the next check treats
                // like an empty one.
                var notes = projects?.Projects?.Where(x => x.Notes != null).SelectMany(x => x.Notes)
                    .Where(x => !string.IsNullOrEmpty(x.IconUrl)).ToList();
                if (notes == null || !notes.Any())
                    return;

                var folder = Path.Combine(IoService.GetApplicationPath(), "Favicons");
                Directory.CreateDirectory(folder);

                // Tasks sharing an address share one request: three tasks with one IconUrl cause a
                // single download, and all three get the same path.
                foreach (var group in notes.GroupBy(x => x.IconUrl))
                {
                    var path = Path.Combine(folder, GetFileName(group.Key));
                    if (!File.Exists(path))
                    {
                        var bytes = await WebService.DownloadFile(group.Key, CancellationToken.None).ConfigureAwait(false);
                        // DownloadFile gives null on failure; no file is written, so the next call
                        // tries that address again.
                        if (bytes == null || bytes.Length == 0)
                            continue;

                        File.WriteAllBytes(path, bytes);
                    }

                    foreach (var note in group)
                        note.FaviconPath = path;
                }
            }
            catch (Exception ex)
            {
                // A write error ends the remaining groups, while groups already handled keep their
                // new path.
                Log.Error(ex, "UpdateFavicons failed");
            }
        }

        private static string GetFileName(string url)
        {
            using (var md5 = MD5.Create())
            {
                var hash = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(url))).Replace("-", "");
                // Only the URL path counts, so a path ending in /icon.png with a query gives .png;
                // a relative URL or a path without an extension gives .ico.
                var extension = Uri.TryCreate(url, UriKind.Absolute, out var uri) ? Path.GetExtension(uri.AbsolutePath) : "";
                return hash + (string.IsNullOrEmpty(extension) ? ".ico" : extension);
            }
        }
    }
}
