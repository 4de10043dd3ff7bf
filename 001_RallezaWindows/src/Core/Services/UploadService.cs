using Ralleza.Windows.ApiModels;
using Serilog;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ralleza.Windows.Core.Services
{
    /// <summary>
    /// Sends the queue of created and deleted tasks that IoService.AddNote fills.
    /// </summary>
    public static partial class UploadService
    {
        /// <summary>
        /// Sends the queued tasks. The server's ids replace 0 in the project cache and the sent
        /// tasks leave the queue; on failure they stay for the next upload. Only cancellation
        /// propagates.
        /// </summary>
        internal static async Task SendNotes(WebService webService, CancellationToken ct = default)
        {
            try
            {
                var notes = IoService.LoadNotes();
                if (webService == null || !notes.Any())
                    return;

                var saved = await webService.SendNotes(notes, ct).ConfigureAwait(false);
                if (saved == null)
                {
                    Log.Warning("SendNotes failed, {Count} tasks stay queued", notes.Count);
                    return;
                }

                var projects = ProjectService.Get();
                var cached = projects?.Projects?.Where(x => x.Notes != null).SelectMany(x => x.Notes).ToList();
                if (cached != null)
                {
                    foreach (var note in saved)
                    {
                        var local = cached.FirstOrDefault(x => x.InternalId == note.InternalId);
                        if (local != null && local.Id == 0)
                            local.Id = note.Id;
                    }

                    ProjectService.Save(projects);
                }

                IoService.RemoveNotes(notes);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SendNotes failed");
            }
        }
    }
}
