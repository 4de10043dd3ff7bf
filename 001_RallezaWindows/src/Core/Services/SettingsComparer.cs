/*
 * Detects which settings differ between the server's copy and the client's current copy. Both are
 * projected into the private ApplicationSettings shape. Reflection then walks its public
 * properties and keeps each one whose server and client values differ, keyed by property name and
 * holding the server value. The result is stored in LastChanges on the shared instance until the
 * next Compare or ResetLastChanges. Blur rule lists are compared by rule Id; every other property
 * uses value equality.
 */
using System.Collections.Generic;
using System.Linq;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Enums;
using Ralleza.Windows.Models;
using NuGet;
using Serilog;


namespace Ralleza.Windows.Core.Services
{
    public class SettingsComparer
    {
        private static SettingsComparer _instance;
        /// <summary>
        /// Created on first access and reused afterwards, so every caller reads and overwrites the
        /// same LastChanges.
        /// </summary>
        public static SettingsComparer Instance => _instance ?? (_instance = new SettingsComparer());
        /// <summary>
        /// A fresh dictionary is built on each Compare call, and it is null after ResetLastChanges.
        /// Keys are ApplicationSettings property names and values are the server-side values.
        /// </summary>
        public Dictionary<string, object> LastChanges { get; private set; }


        public Dictionary<string, object> Compare(SettingsModel serverSettings, SettingsInfoModel currentSettings)
        {
            // Replaced before the null check, so a null argument yields an empty dictionary
            // instead of leaving the previous call's changes visible.
            LastChanges = new Dictionary<string, object>();
            if (serverSettings == null || currentSettings == null)
            {
                return LastChanges;
            }

            var serverSettingsMap = MapServerSettings(serverSettings);
            var clientSettingsMap = MapClientSettings(currentSettings);

            // Both maps are ApplicationSettings, so each PropertyInfo can read both objects. A
            // property added to ApplicationSettings is picked up automatically. If only one mapper
            // sets it, the other side keeps its default and will usually show as changed.
            var changedSettings = serverSettingsMap.GetType()
                .GetProperties()
                .Select(x => new
                {
                    Name = x.Name,
                    ServerVal = x.GetValue(serverSettingsMap),
                    ClientVal = x.GetValue(clientSettingsMap)
                })
                .Where(x => !Compare(x.ServerVal, x.ClientVal))
                .ToList();

            // Property names are unique within the type, so no key is added twice.
            LastChanges.AddRange(changedSettings.Select(x => new KeyValuePair<string, object>(x.Name, x.ServerVal)));

            if (changedSettings.Count > 0)
            {
                // Each entry is written as Name:server|client, for example
                // "AppTracking:True|False".
                Log.Warning("Server settings changed: {changedSettings}",
                    string.Join("; ", changedSettings.Select(x => $"{x.Name}:{x.ServerVal}|{x.ClientVal}")));
            }

            return LastChanges;
        }

        /// <summary>
        /// Returns true when the two values count as equal. object.Equals compares booleans, enums
        /// and nullable ints by value, so null and null match, while null and 5 do not.
        /// </summary>
        private bool Compare(object serverVal, object clientVal)
        {
            // Special handling for rule collections to handle null/empty properly
            if (serverVal is IReadOnlyCollection<ApiScreenshotBlurRule> serverRules &&
                clientVal is IReadOnlyCollection<ApiScreenshotBlurRule> clientRules)
            {
                // Without this branch, object.Equals would compare the list instances by reference
                // and always report a change.
                return CompareScreenshotBlurRules(serverRules, clientRules);
            }
            
            return object.Equals(clientVal, serverVal);
        }
        
        /// <summary>
        /// The mappers turn null lists into empty ones, so normally two lists arrive here. Only Id
        /// is compared, so a rule that keeps its Id but changes other fields counts as unchanged.
        /// For example, server Ids {1,2} and client Ids {2,1} are equal, while {1,1} and {1,2} fail
        /// because server Id 2 is missing on the client.
        /// </summary>
        private bool CompareScreenshotBlurRules(
            IReadOnlyCollection<ApiScreenshotBlurRule> serverRules,
            IReadOnlyCollection<ApiScreenshotBlurRule> clientRules)
        {
            if (serverRules == null && clientRules == null)
            {
               return true;
            }   
            
            // Can't be equal if counts don't match
            if (serverRules.Count != clientRules.Count)
            {
                return false;
            }

            // Contains on a List is a linear scan, so each loop costs about count × count checks.
            var serverIds = serverRules.Select(x => x.Id).ToList();
            var clientIds = clientRules.Select(x => x.Id).ToList();
            // Check for any client rules not in server rules
            foreach (var clientId in clientIds)
            {
                if (!serverIds.Contains(clientId))
                {
                    return false;
                }
            }
            
            // Check for any server rules not in client rules
            foreach (var serverId in serverIds)
            {
                if (!clientIds.Contains(serverId))
                {
                    return false;
                }
            }
           
            return true;
        }

        /// <summary>
        /// Sets LastChanges to null rather than emptying it, so readers must check for null.
        /// </summary>
        public void ResetLastChanges()
        {
            LastChanges = null;
        }

        /// <summary>
        /// Shared shape for both sides. Its property names become the keys of LastChanges.
        /// </summary>
        class ApplicationSettings
        {
            public int? ScreenshotCount { get; set; }

            public bool ActivityLevelTracking { get; set; }

            public bool AppTracking { get; set; }

            public bool UrlTracking { get; set; }

            public bool AllowOfflineTime { get; set; }

            public IdleTimePermitionType? IdleTimePermition { get; set; }

            public bool ScreenshotNotify { get; set; }

            public bool PlaySound { get; set; }

            public bool AllowRemoveTime { get; set; }

            public bool ForceDesktopAppAutostart { get; set; }
            
            public bool CanAddTasks { get; set; }
            
            public bool CanRemoveTasks { get; set; }

            public bool TrackDesktopEvents { get; set; }

            public bool AllowChangeNotificationSettingsInDesktop { get; set; }
            
            public bool AutoBlurScreenshots { get; set; }

            public IReadOnlyCollection<ApiScreenshotBlurRule> ApplicationBlurList { get; set; }

            public IReadOnlyCollection<ApiScreenshotBlurRule> DomainBlurList { get; set; }
            
            public bool MeetingTracking { get; set; }
            public bool TrackMeetingIdleTime { get; set; }
            public bool UsbDriveTracking { get; set; }
        }

        private ApplicationSettings MapServerSettings(SettingsModel settings)
        {
            return new ApplicationSettings
            {
                ActivityLevelTracking = settings.ActivityLevelTracking,
                AppTracking = settings.AppTracking,
                ScreenshotCount = settings.ScreenshotCount,
                ScreenshotNotify = settings.ScreenshotNotify,
                PlaySound = settings.ScreenshotNotifyPlaySound,
                AllowOfflineTime = settings.AllowOfflineTime,
                IdleTimePermition = settings.IdleTimePermition,
                UrlTracking = settings.UrlTracking,
                AllowRemoveTime = settings.AllowRemoveTime,
                ForceDesktopAppAutostart = settings.ForceDesktopAppAutostart,
                CanAddTasks = settings.CanAddTasks,
                CanRemoveTasks = settings.CanRemoveTasks,
                TrackDesktopEvents = settings.TrackDesktopEvents,
                AllowChangeNotificationSettingsInDesktop = settings.AllowChangeNotificationSettingsInDesktop,
                AutoBlurScreenshots = settings.AutoBlurScreenshots,
                ApplicationBlurList = settings.ApplicationBlurList ?? new List<ApiScreenshotBlurRule>(),
                DomainBlurList = settings.DomainBlurList ?? new List<ApiScreenshotBlurRule>(),
                MeetingTracking = settings.MeetingTracking,
                TrackMeetingIdleTime = settings.TrackMeetingIdleTime,
                UsbDriveTracking = settings.UsbDriveTracking
            };
        }

        /// <summary>
        /// Mirrors MapServerSettings property for property, so both objects carry the same fields
        /// for the reflective comparison.
        /// </summary>
        private ApplicationSettings MapClientSettings(SettingsInfoModel settings)
        {
            return new ApplicationSettings
            {
                ActivityLevelTracking = settings.ActivityLevelTracking,
                AppTracking = settings.AppTracking,
                UrlTracking = settings.UrlTracking,
                ScreenshotCount = settings.ScreenshotCount,
                ScreenshotNotify = settings.ScreenshotNotify,
                PlaySound = settings.PlaySound,
                AllowOfflineTime = settings.AllowOfflineTime,
                IdleTimePermition = settings.IdleTimePermition,
                AllowRemoveTime = settings.AllowRemoveTime,
                ForceDesktopAppAutostart = settings.ForceDesktopAppAutostart,
                CanAddTasks = settings.CanAddTasks,
                CanRemoveTasks = settings.CanRemoveTasks,
                TrackDesktopEvents = settings.TrackDesktopEvents,
                AllowChangeNotificationSettingsInDesktop = settings.AllowChangeNotificationSettingsInDesktop,
                AutoBlurScreenshots = settings.AutoBlurScreenshots,
                ApplicationBlurList = settings.ApplicationBlurList ?? new List<ApiScreenshotBlurRule>(),
                DomainBlurList = settings.DomainBlurList ?? new List<ApiScreenshotBlurRule>(),
                MeetingTracking = settings.MeetingTracking,
                TrackMeetingIdleTime = settings.TrackMeetingIdleTime,
                UsbDriveTracking = settings.UsbDriveTracking
            };
        }
    }
}
