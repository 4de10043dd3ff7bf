using Ralleza.Windows.ApiModels;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Ralleza.Windows.Core.Services
{
    /// <summary>
    /// The user's break allowances (BreakSettings.json), the running break, and the finished breaks
    /// waiting for upload (Breaks.json), all in the application folder.
    /// </summary>
    public static class BreaksService
    {
        internal const string QueueFile = "Breaks.json";
        private const string SettingsFile = "BreakSettings.json";

        private static readonly object _lock = new object();

        /// <summary>
        /// The running break, or null.
        /// </summary>
        public static BreakPeriod CurrentBreak { get; private set; }

        private static string SettingsPath => Path.Combine(IoService.GetApplicationPath(), SettingsFile);

        private static string QueuePath => Path.Combine(IoService.GetApplicationPath(), QueueFile);

        /// <summary>
        /// The stored break allowances; never null.
        /// </summary>
        public static List<UserBreakApiModel> GetSettings()
        {
            return IoService.ReadJson<List<UserBreakApiModel>>(SettingsPath) ?? new List<UserBreakApiModel>();
        }

        public static void SaveSettings(List<UserBreakApiModel> breaks)
        {
            IoService.WriteJson(SettingsPath, breaks ?? new List<UserBreakApiModel>());
        }

        /// <summary>
        /// Starts a break of the given allowance; it becomes CurrentBreak.
        /// </summary>
        public static BreakPeriod StartBreak(UserBreakApiModel userBreak, DateTime utcNow, string sessionId, Guid? headPeriodId)
        {
            CurrentBreak = new BreakPeriod
            {
                Id = Guid.NewGuid(),
                BreakId = userBreak?.Id,
                DateStart = utcNow,
                SessionId = sessionId,
                HeadPeriodId = headPeriodId,
            };

            return CurrentBreak;
        }

        /// <summary>
        /// Ends the running break at utcNow, queues it for upload and takes it off its allowance
        /// (UsedDuration, RemainingDurationSeconds, RemainingCount; available while some count and
        /// time are left, as the server counts it). Null when no break runs.
        /// </summary>
        public static BreakPeriod StopBreak(DateTime utcNow)
        {
            var current = CurrentBreak;
            if (current == null)
                return null;

            try
            {
                current.DateEnd = utcNow;
                current.DateSave = utcNow;
                current.Duration = Math.Max(0, (utcNow - current.DateStart).TotalSeconds);

                lock (_lock)
                {
                    var queue = LoadBreaks();
                    queue.Add(current);
                    IoService.WriteJson(QueuePath, queue);

                    var settings = GetSettings();
                    var allowance = settings.FirstOrDefault(x => x.Id == current.BreakId);
                    if (allowance != null)
                    {
                        allowance.UsedDuration += current.Duration;
                        allowance.RemainingDurationSeconds = Math.Max(0, allowance.RemainingDurationSeconds - current.Duration);
                        allowance.RemainingCount = Math.Max(0, allowance.RemainingCount - 1);
                        allowance.IsAvailable = allowance.RemainingCount > 0 && allowance.RemainingDurationSeconds > 0;
                        SaveSettings(settings);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "StopBreak failed");
            }

            CurrentBreak = null;
            return current;
        }

        /// <summary>
        /// Sends the queued breaks one by one; the sent ones leave the queue.
        /// </summary>
        public static async Task SendBreaks(WebService ws)
        {
            if (ws == null)
                return;

            try
            {
                foreach (var item in LoadBreaks())
                {
                    if (!await ws.SendBreakPeriod(item).ConfigureAwait(false))
                    {
                        Log.Warning("SendBreakPeriod {Id} failed", item.Id);
                        continue;
                    }

                    lock (_lock)
                    {
                        IoService.WriteJson(QueuePath, LoadBreaks().Where(x => x.Id != item.Id).ToList());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SendBreaks failed");
            }
        }

        internal static List<BreakPeriod> LoadBreaks()
        {
            return IoService.ReadJson<List<BreakPeriod>>(QueuePath) ?? new List<BreakPeriod>();
        }
    }
}
