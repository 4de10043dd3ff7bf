using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Models;
using Serilog;

namespace Ralleza.Windows.Core.Services
{
    /// <summary>
    /// Packs the log files and the Windows error events into one zip, uploads it and posts the
    /// support request that points at the uploaded file.
    /// </summary>
    internal static partial class DiagnosticsService
    {
        /// <summary>
        /// Files whose names start with "log" in logsFolder go into the zip as they are, the events
        /// as events.json. False when the upload or the request fails; the zip is always deleted.
        /// </summary>
        internal static async Task<bool> SendDiagnostics(WebService webService, string subject, string description,
            string logsFolder, List<WinEventViewerLog> events)
        {
            var zipPath = Path.Combine(Path.GetTempPath(), $"diagnostics_{Guid.NewGuid():N}.zip");
            try
            {
                CreateZip(zipPath, logsFolder, events);

                var blobPath = await webService.UploadDiagnostics(zipPath).ConfigureAwait(false);
                if (string.IsNullOrEmpty(blobPath))
                {
                    Log.Warning("Diagnostics upload failed");
                    return false;
                }

                var request = new SupportRequestApiModel
                {
                    Subject = subject,
                    Description = description,
                    DiagnosticsBlobPath = blobPath,
                    OSName = $"{Environment.OSVersion.VersionString} {(Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit")}"
                };
                return await webService.SendSupportRequest(request).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Send diagnostics failed");
                return false;
            }
            finally
            {
                try
                {
                    File.Delete(zipPath);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Diagnostics zip was not deleted");
                }
            }
        }

        private static void CreateZip(string zipPath, string logsFolder, List<WinEventViewerLog> events)
        {
            using (var zip = new ZipArchive(File.Create(zipPath), ZipArchiveMode.Create))
            {
                if (Directory.Exists(logsFolder))
                {
                    foreach (var file in Directory.GetFiles(logsFolder, "log*"))
                    {
                        // The current log is held open by Serilog, so it is read with shared access.
                        using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var target = zip.CreateEntry(Path.GetFileName(file)).Open())
                        {
                            source.CopyTo(target);
                        }
                    }
                }

                using (var writer = new StreamWriter(zip.CreateEntry("events.json").Open()))
                {
                    writer.Write(JsonConvert.SerializeObject(events ?? new List<WinEventViewerLog>(), Formatting.Indented));
                }
            }
        }
    }
}
