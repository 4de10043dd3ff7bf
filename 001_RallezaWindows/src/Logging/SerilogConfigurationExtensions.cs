using System;
using System.Runtime.Caching;
using Serilog.Events;

namespace Ralleza.Windows.Logging
{
    /// <summary>
    /// Both filters share one in-memory cache and key it by the hash text alone. An exception
    /// message and a warning template with equal hashes therefore suppress each other.
    /// </summary>
    public static class SerilogConfigurationExtensions
    {
        /// <summary>
        /// Укажет логгеру пропускать одно и то же исключение в течение короткого времени
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public static Serilog.LoggerConfiguration WithUniqueExceptionsByTimespan(
        this Serilog.LoggerConfiguration configuration,
        TimeSpan snoozeFor
        )
        {
            _snoozeLogFor = snoozeFor;
            return configuration.Filter.ByIncludingOnly(FilterLogByExceptionMessage);
        }

        /// <summary>
        /// Bot logger(application insights) will not send the same warning messages
        /// in short period of time even if they are containing different parameters
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public static Serilog.LoggerConfiguration WithUniqueWarningsByTimespan(
        this Serilog.LoggerConfiguration configuration,
        TimeSpan snoozeFor)
        {
            _snoozeLogFor = snoozeFor;
            return configuration.Filter.ByIncludingOnly(FilterLogByWarningMessageTemplate);
        }

        /// <summary>
        /// Events without an exception pass. An exception whose message was logged within the
        /// snooze span is dropped, whatever its level or type.
        /// </summary>
        private static bool FilterLogByExceptionMessage(LogEvent logEvent)
        {
            if (logEvent.Exception == null)
                return true; // exceptions only

            var exceptionKey = logEvent.Exception.Message.GetHashCode().ToString();

            // check if this exception message was already logged within the snooze span
            if (_cache.Contains(exceptionKey))
                return false;

            var policy = new CacheItemPolicy
            {
                AbsoluteExpiration = new DateTimeOffset(DateTime.UtcNow.Add(_snoozeLogFor))
            };

            _cache.Add(exceptionKey, exceptionKey, policy);

            return true;
        }

        /// <summary>
        /// Only warnings are filtered. The key is the template, not the rendered text, so the same
        /// warning with different parameters is dropped for the snooze span.
        /// </summary>
        private static bool FilterLogByWarningMessageTemplate(LogEvent logEvent)
        {
            if (logEvent.Level != LogEventLevel.Warning)
            {
                // not warning
                return true;
            }

            var warningKey = logEvent.MessageTemplate.ToString().GetHashCode().ToString();

            if (_cache.Contains(warningKey))
            {
                // don't log, warning for this template was recently logged
                return false;
            }

            var policy = new CacheItemPolicy
            {
                AbsoluteExpiration = new DateTimeOffset(DateTime.UtcNow.Add(_snoozeLogFor))
            };

            _cache.Add(warningKey, warningKey, policy);

            return true;
        }

        private static readonly MemoryCache _cache =
            new MemoryCache("Garroza_UniqueLogEntries");

        /// <summary>
        /// The expiry is absolute from the first logged event; later repeats do not extend it.
        /// The filters set it from their snoozeFor argument.
        /// </summary>
        private static TimeSpan _snoozeLogFor = TimeSpan.FromMinutes(30);
    }
}
