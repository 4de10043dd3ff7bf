using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Core.Extensions;
using Ralleza.Windows.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralleza.Windows.Core.Services
{
    /// <summary>
    /// Singleton holding per-minute usage totals; failures in its methods are logged and never
    /// rethrown.
    /// </summary>
    public class InMemoryDataStore
    {
        private static InMemoryDataStore _instance;
        // By date + app name
        private readonly Dictionary<string, AppTime> _apps;
        // By date + url
        private readonly Dictionary<string, UrlInfo> _urls;
        // By date
        private readonly Dictionary<DateTime, string> _activities;

        public static InMemoryDataStore Instance
        {
            get
            {
                // Created on first access; the private constructor makes this the only way to get
                // an instance.
                if (_instance == null)
                {
                    _instance = new InMemoryDataStore();
                }
                return _instance;
            }
        }

        private InMemoryDataStore()
        {
            _apps = new Dictionary<string, AppTime>();
            _urls = new Dictionary<string, UrlInfo>();
            _activities = new Dictionary<DateTime, string>();
        }

        private string FormatKey(DateTime date)
        {
            // Minute granularity: 09:05:10 and 09:05:50 on the same day give the same prefix, so
            // their durations add up under one key.
            return $"{date:yyyy.MM.dd-HH:mm}";
        }

        private string FormatKey(DateTime date, string subKey)
        {
            // Name and URL are lower-cased and trimmed, so " Chrome" and "chrome" in the same
            // minute share one entry.
            return $"{FormatKey(date)}_{subKey.ToLower().Trim()}";
        }

        public void SaveApp(string name, double duration, DateTime date)
        {
            try
            {
                if (string.IsNullOrEmpty(name))
                {
                    // The exception is caught and logged below, so callers never see it and
                    // nothing is stored.
                    throw new ArgumentNullException(nameof(name));
                }

                var key = FormatKey(date, name);

                if (_apps.ContainsKey(key))
                {
                    // The stored ApplicationName keeps the spelling from the first save in that
                    // minute.
                    _apps[key].Duration += duration;
                }
                else
                {
                    _apps.Add(key, new AppTime
                    {
                        Date = date,
                        Duration = duration,
                        ApplicationName = name,
                    });
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Save app failed");
            }
        }

        public void SaveUrl(UrlInfo urlInfo, long duration, DateTime date)
        {
            try
            {
                // A null UrlInfo or empty URL is ignored without logging.
                if (string.IsNullOrEmpty(urlInfo?.FullUrl))
                {
                    return;
                }

                var url = urlInfo.FullUrl;
                var key = FormatKey(date, url);

                if (_urls.ContainsKey(key))
                {
                    _urls[key].Duration += duration;
                }
                else
                {
                    _urls.Add(key, new UrlInfo
                    {
                        Browser = urlInfo.Browser,
                        Date = date,
                        Duration = duration,
                        FullUrl = url,
                        Title = urlInfo.Title,
                    });
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Save url failed");
            }
        }

        /// <summary>
        /// Keyed by the exact DateTime, not by minute.
        /// </summary>
        public void SaveActivity(DateTime date, bool isActive)
        {
            try
            {
                if (_activities.Any())
                {
                    if (!_activities.ContainsKey(date))
                    {
                        _activities.Add(date, isActive ? "1" : "0");
                    }
                    else
                    {
                        // Each call appends one "1" or "0", so the value records the samples for
                        // that exact time in call order.
                        _activities[date] += isActive ? "1" : "0";
                    }
                }
                else
                {
                    _activities.Add(date, isActive ? "1" : "0");
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Save activity failed");
            }
        }

        public List<AppTime> GetAppTimeList(DateTime? date = null)
        {
            try
            {
                if (!date.HasValue)
                {
                    return _apps.Values.ToList();
                }

                var key = FormatKey(date.Value);
                // Returns entries outside the given minute only, both earlier and later; the
                // minute itself is left out.
                return _apps.Where(x => !x.Key.StartsWith(key)).Select(x => x.Value).ToList();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "GetAppTimeList failed");
                // A failure returns an empty list, the same as having no data.
                return new List<AppTime>();
            }
        }

        public Dictionary<DateTime, string> GetActivities()
        {
            try
            {
                // Callers get a copy; changing it does not touch the store.
                return new Dictionary<DateTime, string>(_activities);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "GetActivities failed");
                return new Dictionary<DateTime, string>();
            }
        }

        public List<UrlInfo> GetUrlList(DateTime? date = null)
        {
            try
            {
                if (!date.HasValue)
                {
                    return _urls.Values.ToList();
                }

                var key = FormatKey(date.Value);
                return _urls.Where(x => !x.Key.StartsWith(key)).Select(x => x.Value).ToList();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "GetUrlList failed");
                return new List<UrlInfo>();
            }
        }

        public void ClearAppsList(DateTime? date = null)
        {
            try
            {
                if (!date.HasValue)
                {
                    _apps.Clear();
                    return;
                }

                var key = FormatKey(date.Value);
                // Removes every entry outside the given minute and keeps that minute's entries.
                _apps.RemoveAll(x => !x.Key.StartsWith(key));
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "ClearAppsList failed");
            }
        }

        public void ClearUrlsList(DateTime? date = null)
        {
            try
            {
                if (!date.HasValue)
                {
                    _urls.Clear();
                    return;
                }

                var key = FormatKey(date.Value);
                _urls.RemoveAll(x => !x.Key.StartsWith(key));
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "ClearUrlsList failed");
            }
        }

        public void ClearActivities()
        {
            try
            {
                _activities.Clear();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "ClearActivities failed");
            }
        }
    }
}
