using Ralleza.Data.Events;
using Ralleza.Windows.ApiModels;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ralleza.Windows.Core.Services
{
    /// <summary>
    /// Usage events (app-on, task-added, tracking-started ...), kept only while the company's
    /// TrackDesktopEvents is set. They wait in Events.json in the application folder until sent.
    /// Nothing here throws: it runs in constructors and exit paths.
    /// </summary>
    public partial class EventService
    {
        internal const string QueueFile = "Events.json";

        private static readonly object _lock = new object();

        /// <summary>
        /// One send at a time, so that an event is neither sent twice nor dropped unsent.
        /// </summary>
        private static readonly SemaphoreSlim _sending = new SemaphoreSlim(1, 1);

        public static EventService Instance { get; } = new EventService();

        private EventService()
        {
        }

        private static string QueuePath => Path.Combine(IoService.GetApplicationPath(), QueueFile);

        /// <summary>
        /// Queues the event dated utcNow when the settings track desktop events; returns the queued
        /// event, or null when it was dropped.
        /// </summary>
        internal DesktopEventApiModel QueueEvent(string type, IRallezaEvent data, DateTime utcNow)
        {
            try
            {
                if (!SettingsService.Get().TrackDesktopEvents)
                    return null;

                var item = new DesktopEventApiModel { Date = utcNow, Type = type, Json = JsonConvert.SerializeObject(data) };
                lock (_lock)
                {
                    var events = LoadEvents();
                    events.Add(item);
                    IoService.WriteJson(QueuePath, events);
                }

                return item;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "QueueEvent {Type} failed", type);
                return null;
            }
        }

        /// <summary>
        /// The queued events, oldest first; never null.
        /// </summary>
        internal List<DesktopEventApiModel> LoadEvents()
        {
            return IoService.ReadJson<List<DesktopEventApiModel>>(QueuePath) ?? new List<DesktopEventApiModel>();
        }

        /// <summary>
        /// Sends the queued events; the sent ones leave the queue. Events queued meanwhile stay for
        /// the next send.
        /// </summary>
        public async Task SendEvents(WebService ws)
        {
            if (ws == null)
                return;

            await _sending.WaitAsync().ConfigureAwait(false);
            try
            {
                var events = LoadEvents();
                if (!events.Any())
                    return;

                if (!await ws.SendEvents(events).ConfigureAwait(false))
                {
                    Log.Warning("SendEvents failed, {Count} events stay queued", events.Count);
                    return;
                }

                // Only this method removes, and new events are appended, so the sent ones are
                // still the first ones.
                lock (_lock)
                {
                    IoService.WriteJson(QueuePath, LoadEvents().Skip(events.Count).ToList());
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SendEvents failed");
            }
            finally
            {
                _sending.Release();
            }
        }
    }
}
